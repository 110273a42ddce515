/*
 * Two placements for automatically created monitors; Alongside is 0 and so the default.
 */
namespace Mimerex.WebApp.ViewModels.Admin.SettingsAM.AutomaticMonitorCreation;

public enum AutomaticMonitorCreationPlacement
{
    Alongside,
    Under
}
