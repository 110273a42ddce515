/*
 * Converts data queries between the API database entity and the admin edit, detail and query view
 * models, with most bodies generated by Mapperly from case-insensitive name matches.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.ViewModels.Admin;
using Riok.Mapperly.Abstractions;

namespace Mimerex.WebApp.Mappers.Common;

[Mapper(
    PropertyNameMappingStrategy = PropertyNameMappingStrategy.CaseInsensitive)]
internal static partial class DataQueryMapper
{
    /// <summary>
    /// The view's Id is bound explicitly to the entity's lowercase id. The reverse mapping relies
    /// on the case-insensitive match instead.
    /// </summary>
    [MapProperty([nameof(EditDataQueryViewModel.Id)],
            [nameof(DataQuery.id)])]
    public static partial DataQuery? ToDataQuery(this EditDataQueryViewModel? source);

    public static partial EditDataQueryViewModel? ToEditDataQueryViewModel(this DataQuery? source);

    public static partial DataQueryDetailViewModel? ToDataQueryDetailViewModel(this DataQuery? source);

    /// <summary>
    /// This body is written by hand: it uses the language's conversion from the detail view model
    /// to DataQuery, not a generated member-by-member copy.
    /// </summary>
    public static DataQuery? ToDataQuery(this DataQueryDetailViewModel? source) => source;

    public static partial DataQueryQueryViewModel? ToDataQueryQueryViewModel(this DataQuery? source);

    public static partial DataQuery? ToDataQuery(this DataQueryQueryViewModel? source);
}
