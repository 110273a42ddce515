/*
 * Maps a dbo.wIdSeq row: a numbering sequence with prefix, suffix and next-number text, its kind
 * and a bUse flag.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.wIdSeq")]
    public partial class wIdSeq
    {
        public virtual bool bUse { get; set; }

        public virtual int? IdSeqTypeId { get; set; }

        public virtual int? liKindId { get; set; }

        /// <summary>
        /// NextNumber is a string, so any arithmetic on it needs a parse first.
        /// </summary>
        public virtual string NextNumber { get; set; }

        public virtual string sKindName { get; set; }

        public virtual string sName { get; set; }

        public virtual string txtPrefix { get; set; }

        public virtual string txtSuffix { get; set; }
    }
}
