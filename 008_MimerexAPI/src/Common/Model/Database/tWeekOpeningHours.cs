/*
 * Maps dbo.tWeekOpeningHours: one weekly time window, set per weekday by seven flags and valid
 * from dValidSince until an optional dInvalidSince.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tWeekOpeningHours")]
    public partial class tWeekOpeningHours
    {
        [Key]
        public virtual int iWeekOpeningHoursId { get; set; }

        public virtual DateTime dValidSince { get; set; }

        public virtual DateTime? dInvalidSince { get; set; }

        public virtual bool bSunday { get; set; }

        public virtual bool bMonday { get; set; }

        public virtual bool bTuesday { get; set; }

        public virtual bool bWednesday { get; set; }

        public virtual bool bThursday { get; set; }

        public virtual bool bFriday { get; set; }

        public virtual bool bSaturday { get; set; }

        public virtual int liOpeningHoursId { get; set; }

        /// <summary>Hours after midnight, e.g. 8.5 for 08:30.</summary>
        public virtual double nOpeningHour { get; set; }

        /// <summary>
        /// This uses the same scale as nOpeningHour, so 17.25 means 17:15; both are non-nullable,
        /// so unset values are written as 0.
        /// </summary>
        public virtual double nClosingHour { get; set; }
    }
}
