/*
 * A check result that also carries per-section coverage results.
 */
namespace Mimerex.WebApp.Models.CheckSettings;

public class CheckSectionCoverageSettings : CheckSettingsItem
{
    public List<SectionCoverageTestResult> Table { get; set; } = [];
}
