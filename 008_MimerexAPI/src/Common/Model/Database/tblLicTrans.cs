/*
 * Holds a dbo.tblLicTrans row of three ints and a description. No property is a [Key], so Insert
 * writes all four.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblLicTrans")]
    public partial class tblLicTrans
    {
        public virtual int LicNodeId { get; set; }

        public virtual int lintProductId { get; set; }

        public virtual int NodeId { get; set; }

        public virtual string txtDesc { get; set; }
    }
}
