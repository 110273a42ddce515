/*
 * Common fields of one check: a check type fixed at creation, a status defaulting to Ok, and name,
 * consequence and retrieval texts.
 */
namespace Mimerex.WebApp.Models.CheckSettings;

public class CheckSettingsItem
{
    public CheckSettingsCheckType CheckType { get; init; }
    public CheckSettingsType Type { get; set; } = CheckSettingsType.Ok;
    public string Name { get; set; } = string.Empty;
    public string Consequence { get; set; } = string.Empty;
    public string Retrieval { get; set; } = string.Empty;
}
