/*
 * Automatic monitor creation settings form; the scope and placement enums come from tblDict
 * through the static using.
 */
using static Mimerex.WebApp.Models.Database.tblDict;

namespace Mimerex.WebApp.ViewModels.Admin.SettingsAM.AutomaticMonitorCreation;

public class AutomaticMonitorCreationViewModel
{
    public bool IsEnabled { get; set; }

    public AutomaticMonitorCreationScope ScopeType { get; set; }

    public AutomaticMonitorCreationPlacement PlacementType { get; set; }

    /// <summary>
    /// Starts empty rather than null, as do the two lists and ExceptionClasses.
    /// </summary>
    public string ScopeObjects { get; set; } = string.Empty;

    public List<SuggestDictModel> ScopeObjectsInitial { get; set; } = [];

    public string ExceptionClasses { get; set; } = string.Empty;

    public List<SuggestDictModel> ExceptionClassesInitial { get; set; } = [];
}
