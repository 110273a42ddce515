/*
 * Holds a list of checks and returns those whose status is not Ok.
 */
namespace Mimerex.WebApp.Models.CheckSettings;

public class CheckSettingsModel
{
    public List<CheckSettingsItem> Checks { get; set; } = [];

    public List<CheckSettingsItem> ReturnInvalidChecks() => Checks.Where(ch => ch.Type != CheckSettingsType.Ok).ToList();
}
