/*
 * Maps Entra tenant records to and from the admin edit view model, and maps Entra feature flags
 * between model and view model, with generated Mapperly bodies.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models.Admin.Entra;
using Mimerex.WebApp.ViewModels.Admin.Settings;
using Riok.Mapperly.Abstractions;

namespace Mimerex.WebApp.Mappers.Common;

[Mapper(
    PropertyNameMappingStrategy = PropertyNameMappingStrategy.CaseInsensitive)]
internal static partial class EntraMapper
{
    public static partial EditEntraViewModel? ToEditEntraViewModel(this AzureAdTenant? source);

    /// <summary>
    /// Binds Id to the tenant's lowercase id explicitly for this direction only.
    /// </summary>
    [MapProperty([nameof(EditEntraViewModel.Id)],
            [nameof(AzureAdTenant.id)])]
    public static partial AzureAdTenant? ToAzureAdTenant(this EditEntraViewModel? source);
    
    public static partial EntraFeaturesViewModel? ToEntraFeaturesViewModel(this EntraFeaturesModel? source);

    public static partial EntraFeaturesModel? ToEntraFeaturesModel(this EntraFeaturesViewModel? source);
}
