/*
 * Converts language names to and from locale picker items, and turns a language sequence into a
 * list of items.
 */
using Mimerex.API.Common.Model;
using Mimerex.WebApp.ViewModels.Common;
using Riok.Mapperly.Abstractions;

namespace Mimerex.WebApp.Mappers.Common;

[Mapper(
    PropertyNameMappingStrategy = PropertyNameMappingStrategy.CaseInsensitive)]
internal static partial class LocaleMapper
{
    public static partial LocaleItemViewModel? ToLocaleItemViewModel(this LanguageNameModel? source);

    public static partial LanguageNameModel? ToLanguageNameModel(this LocaleItemViewModel? source);

    public static List<LocaleItemViewModel> ToLocaleItemViewModelList(this IEnumerable<LanguageNameModel> source)
    {
        // Uses the single-item method as a method group, so order is kept and any null element
        // becomes a null entry. A null sequence makes Select throw.
        return source.Select(ToLocaleItemViewModel).ToList();
    }
}
