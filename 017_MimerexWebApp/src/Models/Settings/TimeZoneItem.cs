/*
 * Pairs a time zone identifier with the text shown for it.
 */
namespace Mimerex.WebApp.Models.Settings;

public class TimeZoneItem
{
    public string Id { get; set; }
    public string DisplayName { get; set; }
}
