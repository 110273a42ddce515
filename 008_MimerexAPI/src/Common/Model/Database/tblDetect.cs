/*
 * Holds a dbo.tblDetect row for Dapper.Contrib, keyed by the generated intDetectId.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblDetect")]
    public partial class tblDetect
    {
        public virtual int? DetectSourceMethod { get; set; }

        public virtual DateTime? dteCreated { get; set; }

        public virtual DateTime? dteImported { get; set; }

        /// <summary>
        /// dteRqCreated is the only non-nullable date here, so it is written as DateTime.MinValue
        /// if left unset; dteCreated and dteImported can be NULL.
        /// </summary>
        public virtual DateTime dteRqCreated { get; set; }

        [Key]
        public virtual int intDetectId { get; set; }

        public virtual int lintComputerNodeId { get; set; }

        public virtual int lintDetectKindId { get; set; }

        public virtual int lintDetectStatusId { get; set; }

        public virtual int liRqCreatedPersonId { get; set; }
    }
}
