/*
 * A check result that also carries per-section loading message results.
 */
namespace Mimerex.WebApp.Models.CheckSettings;

public class CheckSectionLoadingMessagesSettings : CheckSettingsItem
{
    public List<SectionLoadingMessagesTestResult> Table { get; set; } = [];
}
