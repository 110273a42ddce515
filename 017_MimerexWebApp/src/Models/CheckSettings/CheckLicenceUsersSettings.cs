/*
 * A check result that also records which module it concerns.
 */
using static Mimerex.Global.ModuleInfo;

namespace Mimerex.WebApp.Models.CheckSettings;

public class CheckLicenceUsersSettings : CheckSettingsItem
{
    public ModuleId ModuleId { get; set; }
}
