/*
 * Holds a dbo.tblProductPack row with the ints lintProductId and lintProductPackId. None of the
 * five properties is a [Key], so Insert writes them all.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblProductPack")]
    public partial class tblProductPack
    {
        public virtual bool bolValid { get; set; }

        public virtual DateTime dteTimeStamp { get; set; }

        public virtual int lintProductId { get; set; }

        public virtual int lintProductPackId { get; set; }

        public virtual string txtCertifiedBy { get; set; }
    }
}
