/*
 * Maps dbo.tSla for Dapper.Contrib, with a generated key and an optional liOpeningHoursId.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tSla")]
    public partial class tSla
    {
        public virtual DateTime? dSlaRemoved { get; set; }

        [Key]
        public virtual int iSlaId { get; set; }

        public virtual int? liOpeningHoursId { get; set; }

        /// <summary>
        /// LocalizedSla and LocalizedSlaDesc are [Write(false)], so they can be read from a query
        /// but are never written; to change the stored text, set sSla or mSlaDesc.
        /// </summary>
        [Write(false)]
        public virtual string LocalizedSla { get; set; }

        [Write(false)]
        public virtual string LocalizedSlaDesc { get; set; }

        public virtual string mSlaDesc { get; set; }

        public virtual string mSlaNotes { get; set; }

        public virtual double? nSlaDeadlineHours { get; set; }

        public virtual double? nSlaQuality { get; set; }

        public virtual double? nSlaReactionHours { get; set; }

        public virtual bool Pause { get; set; }

        public virtual string sSla { get; set; }

        public virtual string sSlaContract { get; set; }
    }
}
