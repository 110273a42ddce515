/*
 * Settings of the software alerts. There is no key.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.SamAlertConfig")]
    public partial class SamAlertConfig
    {
        public virtual int CheckingDetectPeriod { get; set; }

        public virtual int? MaxDetectAgeDays { get; set; }

        public virtual int? RepeatLastAlertAfterDays { get; set; }

        /// <summary>
        /// SendTimeHour is a double, so it can hold part of an hour; 7.5 would give half past
        /// seven.
        /// </summary>
        public virtual double SendTimeHour { get; set; }
    }
}
