/*
 * Converts a table-size row, whose Data and Rows values are text, into a DTO with numeric size in
 * KB and MB and a numeric row count; any text that fails to parse becomes 0.
 */
using Mimerex.Service.Models.Common.DatabaseLogRetention;
using Riok.Mapperly.Abstractions;
using Mimerex.API.Utils;

namespace Mimerex.Service.Mappers.Common;

[Mapper]
public static partial class DatabaseLogRetentionMapper
{
    [MapProperty(nameof(TableSizeInfoModel.Data), nameof(TableSizeInfoDTO.TotalTableSizeInKB), Use = nameof(MapTotalTableSizeInKB))]
    [MapProperty(nameof(TableSizeInfoModel.Data), nameof(TableSizeInfoDTO.TotalTableSizeInMB), Use = nameof(MapTotalTableSizeInMB))]
    [MapProperty(nameof(TableSizeInfoModel.Rows), nameof(TableSizeInfoDTO.RowCount), Use = nameof(MapRowCount))]
    public static partial TableSizeInfoDTO ToTableSizeInfoDTO(this TableSizeInfoModel source);

    private static double MapTotalTableSizeInKB(string data)
    {
        var dataInKB = data.TrimIfEndsWith(" KB");

        // Parsing follows the current culture, so the decimal separator depends on the host; null
        // or unparsable text returns 0.
        if (!Double.TryParse(dataInKB, out var result))
        {
            return 0;
        }

        return result;
    }

    private static double MapRowCount(string rows)
    {
        if (!Double.TryParse(rows, out var result))
        {
            return 0;
        }

        return result;
    }

    private static double MapTotalTableSizeInMB(string data)
    {
        // Reuses the KB parse and divides by 1024, so "2048 KB" gives 2 and an unparsable value
        // gives 0.
        return MapTotalTableSizeInKB(data) / 1024;
    }
}
