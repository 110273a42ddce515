/*
 * Automatic monitor creation applies to All or Selected; All is 0 and so the default.
 */
namespace Mimerex.WebApp.ViewModels.Admin.SettingsAM.AutomaticMonitorCreation;

public enum AutomaticMonitorCreationScope
{
    All,
    Selected
}
