/*
 * Calendar colors with fixed values; Default is 0, so an unset value reads as Default.
 */
namespace Mimerex.WebApp.Shared.Enums;

public enum CalendarColor
{
    Default = 0,
    Green = 1,
    Red = 2,
    Orange = 3
}
