/*
 * Maps a dbo.vSlaLoc row: an SLA id with its localized name, opening-hours id and deadline and
 * reaction times in hours.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.vSlaLoc")]
    public partial class vSlaLoc
    {
        public virtual int iSlaId { get; set; }

        public virtual int liOpeningHoursId { get; set; }

        public virtual string LocalizedSla { get; set; }

        /// <summary>
        /// Nullable doubles, so fractions such as 0.5 hours fit; either may be null.
        /// </summary>
        public virtual double? nSlaDeadlineHours { get; set; }

        public virtual double? nSlaReactionHours { get; set; }
    }
}
