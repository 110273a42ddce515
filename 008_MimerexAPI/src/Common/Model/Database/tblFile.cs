/*
 * Holds a dbo.tblFile row in which Hash is a byte array. No property is a [Key], so Insert writes
 * all four columns.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblFile")]
    public partial class tblFile
    {
        public virtual byte[] Hash { get; set; }

        public virtual int intSize { get; set; }

        public virtual string txtExt { get; set; }

        public virtual string txtName { get; set; }
    }
}
