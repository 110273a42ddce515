/*
 * Translates automatic monitor creation settings between the API model and the admin settings view
 * model, in both directions. The model's flags become enum choices in the view model, and its id
 * collections become comma-separated text. ToSettingsModel reverses each conversion, so a round
 * trip keeps the same values as long as the text parses back into the ids.
 */
using Riok.Mapperly.Abstractions;
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.AM.Model;
using Mimerex.API.Utils;
using Mimerex.WebApp.ViewModels.Admin.SettingsAM.AutomaticMonitorCreation;
using AutomaticMonitorCreationScope = Mimerex.WebApp.ViewModels.Admin.SettingsAM.AutomaticMonitorCreation.AutomaticMonitorCreationScope;

namespace Mimerex.WebApp.Mappers.AM;

[Mapper]
internal static partial class AutomaticMonitorCreationMapper
{
    /// <summary>
    /// Mapperly calls the named helpers for the four properties whose types differ; all other
    /// members are matched by name.
    /// </summary>
    [MapProperty(nameof(AutomaticMonitorCreationModel.CreateAnywhere), nameof(AutomaticMonitorCreationViewModel.ScopeType), Use = nameof(CreateAnywhereToScopeType))]
    [MapProperty(nameof(AutomaticMonitorCreationModel.ScopeParentNodeIds), nameof(AutomaticMonitorCreationViewModel.ScopeObjects), Use = nameof(IntEnumerableToString))]
    [MapProperty(nameof(AutomaticMonitorCreationModel.PlaceAlongside), nameof(AutomaticMonitorCreationViewModel.PlacementType), Use = nameof(PlaceAlongsideToPlacementType))]
    [MapProperty(nameof(AutomaticMonitorCreationModel.ExceptionClassIds), nameof(AutomaticMonitorCreationViewModel.ExceptionClasses), Use = nameof(IntEnumerableToString))]
    public static partial AutomaticMonitorCreationViewModel? ToViewModel(this AutomaticMonitorCreationModel? source);

    [MapProperty(nameof(AutomaticMonitorCreationViewModel.ScopeType), nameof(AutomaticMonitorCreationModel.CreateAnywhere), Use = nameof(ScopeTypeToCreateAnywhere))]
    [MapProperty(nameof(AutomaticMonitorCreationViewModel.PlacementType), nameof(AutomaticMonitorCreationModel.PlaceAlongside), Use = nameof(PlacementTypeToPlaceAlongside))]
    [MapProperty(nameof(AutomaticMonitorCreationViewModel.ScopeObjects), nameof(AutomaticMonitorCreationModel.ScopeParentNodeIds), Use = nameof(StringToIntList))]
    [MapProperty(nameof(AutomaticMonitorCreationViewModel.ExceptionClasses), nameof(AutomaticMonitorCreationModel.ExceptionClassIds), Use = nameof(StringToIntList))]
    public static partial AutomaticMonitorCreationModel? ToSettingsModel(this AutomaticMonitorCreationViewModel? source);

    /// <summary>
    /// true gives All and false gives Selected.
    /// </summary>
    private static AutomaticMonitorCreationScope CreateAnywhereToScopeType(bool createAnywhere)
    {
        return createAnywhere
            ? AutomaticMonitorCreationScope.All
            : AutomaticMonitorCreationScope.Selected;
    }

    private static AutomaticMonitorCreationPlacement PlaceAlongsideToPlacementType(bool placeAlongside)
    {
        return placeAlongside
            ? AutomaticMonitorCreationPlacement.Alongside
            : AutomaticMonitorCreationPlacement.Under;
    }
    
    /// <summary>
    /// Ids [3, 7] become "3,7"; an empty sequence gives an empty string.
    /// </summary>
    private static string IntEnumerableToString(IEnumerable<int> ids)
    {
        return ids.Any()
            ? string.Join(',', ids)
            : string.Empty;
    }

    /// <summary>
    /// Any scope other than All, including Selected, gives false, which matches the false branch of
    /// CreateAnywhereToScopeType.
    /// </summary>
    private static bool ScopeTypeToCreateAnywhere(AutomaticMonitorCreationScope scopeType)
    {
        return scopeType == AutomaticMonitorCreationScope.All
            ? true
            : false;
    }

    /// <summary>
    /// Only Alongside gives true; Under and any other value give false.
    /// </summary>
    private static bool PlacementTypeToPlaceAlongside(AutomaticMonitorCreationPlacement placementType)
    {
        return placementType == AutomaticMonitorCreationPlacement.Alongside
            ? true
            : false;
    }

    /// <summary>
    /// Parsing the comma-separated text is left to the ToIntList extension, so empty or malformed
    /// input behaves as that method decides.
    /// </summary>
    private static IEnumerable<int> StringToIntList(string value)
    {
        return value.ToIntList();
    }
}
