/*
 * Maps dbo.Import, one import job run by a person. It holds the source bytes, progress, flags for
 * validation finished, import finished and error, a text printout, and counts of created and
 * updated records, keyed by identity Id.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.Import")]
    public partial class Import
    {
        public virtual int CreatedAmount { get; set; }

        /// <summary>
        /// Null when no created object is recorded.
        /// </summary>
        public virtual int? CreatedObjectId { get; set; }

        public virtual bool Error { get; set; }

        [Key]
        public virtual int Id { get; set; }

        public virtual bool ImportFinished { get; set; }

        public virtual string JobId { get; set; }

        public virtual int PersonId { get; set; }

        public virtual string Printout { get; set; }

        public virtual int Progress { get; set; }

        /// <summary>
        /// The whole source file as a byte array, loaded in full with the row.
        /// </summary>
        public virtual byte[] Source { get; set; }

        public virtual DateTime StartedDate { get; set; }

        public virtual int UpdatedAmount { get; set; }

        public virtual bool ValidationFinished { get; set; }
    }
}
