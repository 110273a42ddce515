/*
 * Values run from 0 to 5, so default zero means NoRegionSelected.
 */
namespace Mimerex.API.SD.Model.Holidays;

public enum HolidayRegionRefreshStatusReason
{
	NoRegionSelected = 0,
	RegionNotFound = 1,
	CustomRegion = 2,
	NotLoaded = 3,
	Outdated = 4,
	UpToDate = 5
}
