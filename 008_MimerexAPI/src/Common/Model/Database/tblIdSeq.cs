/*
 * Holds a dbo.tblIdSeq row for Dapper.Contrib, keyed by the generated intIdSeqId.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblIdSeq")]
    public partial class tblIdSeq
    {
        public virtual bool bUse { get; set; }

        public virtual int IdSeqTypeId { get; set; }

        [Key]
        public virtual int intIdSeqId { get; set; }

        public virtual int? liKindId { get; set; }

        /// <summary>
        /// NextNumber is text, not an int, so nothing here does arithmetic on it; txtPrefix and
        /// txtSuffix are kept in separate columns.
        /// </summary>
        public virtual string NextNumber { get; set; }

        public virtual string sName { get; set; }

        public virtual string txtPrefix { get; set; }

        public virtual string txtSuffix { get; set; }
    }
}
