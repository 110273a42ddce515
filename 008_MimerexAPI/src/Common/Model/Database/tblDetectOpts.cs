/*
 * Holds a dbo.tblDetectOpts row for Dapper.Contrib. None of its properties is a [Key], so Insert
 * writes all nine as columns.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblDetectOpts")]
    public partial class tblDetectOpts
    {
        public virtual bool bolSwFull { get; set; }

        public virtual bool bolUpdate { get; set; }

        public virtual int intDetectPeriod { get; set; }

        public virtual int lintComputerNodeId { get; set; }

        public virtual int lintDetectId { get; set; }

        public virtual int lintDetectKindId { get; set; }

        public virtual int lintDetectMethodId { get; set; }

        /// <summary>
        /// txtSwExclude and txtSwInclude are plain strings, and a null one is written as NULL.
        /// </summary>
        public virtual string txtSwExclude { get; set; }

        public virtual string txtSwInclude { get; set; }
    }
}
