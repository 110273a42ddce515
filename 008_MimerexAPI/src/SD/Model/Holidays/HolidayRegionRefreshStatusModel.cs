/*
 * Result of a holiday region refresh check; a new instance reports no refresh needed and the
 * UpToDate reason.
 */
namespace Mimerex.API.SD.Model.Holidays
{
    public sealed class HolidayRegionRefreshStatusModel
    {
        public bool RequiresRefresh { get; set; } = false;

        public HolidayRegionRefreshStatusReason Reason { get; set; } = HolidayRegionRefreshStatusReason.UpToDate;
    }
}
