/*
 * Maps dbo.tOpeningHours for Dapper.Contrib, with a generated key; the time zone and holiday
 * region ids are nullable, so a row may name neither.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tOpeningHours")]
    public partial class tOpeningHours
    {
        [Key]
        public virtual int iOpeningHoursId { get; set; }

        public virtual string sOpeningHours { get; set; }

        public virtual int? BankHolidayRegionId { get; set; }

        public virtual string mDescription { get; set; }

        public virtual int? TimeZoneId { get; set; }

        public virtual string mNotes { get; set; }
    }
}
