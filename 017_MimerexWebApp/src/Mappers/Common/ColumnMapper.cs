/*
 * Converts column values in both directions between the API database type and the web app's
 * localized column type, with bodies generated by Mapperly. A null source gives a null result.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models.Database;
using Riok.Mapperly.Abstractions;

namespace Mimerex.WebApp.Mappers.Common;

[Mapper(
    PropertyNameMappingStrategy = PropertyNameMappingStrategy.CaseInsensitive)]
internal static partial class ColumnMapper
{
    public static partial tColumnValue? ToTColumnValue(this vColumnValueLoc? source);

    public static partial vColumnValueLoc? ToVColumnValueLoc(this tColumnValue? source);
}
