/*
 * Holds one dbo.tWorkTime row for Dapper.Contrib, which builds its SQL from the [Table] name and
 * the property names.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tWorkTime")]
    public partial class tWorkTime
    {
        public virtual DateTime dCreated { get; set; }

        public virtual DateTime dModified { get; set; }

        public virtual DateTime dStart { get; set; }

        public virtual DateTime? dStop { get; set; }

        public virtual DateTime? dStopped { get; set; }

        /// <summary>
        /// Insert leaves iWorkTimeId out and returns the id the database generates, while Update
        /// and Delete find the row by it.
        /// </summary>
        [Key]
        public virtual int iWorkTimeId { get; set; }

        public virtual int liCreatedPersonId { get; set; }

        public virtual int liModifiedPersonId { get; set; }

        public virtual int liPersonId { get; set; }

        public virtual int? liStoppedPersonId { get; set; }

        public virtual string mNotes { get; set; }
    }
}
