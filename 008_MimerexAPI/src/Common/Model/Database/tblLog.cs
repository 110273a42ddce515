/*
 * Holds a dbo.tblLog row. No property is a [Key], so Insert writes all four, and an unset dteLog
 * goes in as DateTime.MinValue.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblLog")]
    public partial class tblLog
    {
        public virtual DateTime dteLog { get; set; }

        public virtual int liLogPersonId { get; set; }

        public virtual int lintNodeId { get; set; }

        public virtual string txtLog { get; set; }
    }
}
