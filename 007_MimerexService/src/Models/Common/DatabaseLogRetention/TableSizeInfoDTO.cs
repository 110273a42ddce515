using Mimerex.API;

namespace Mimerex.Service.Models.Common.DatabaseLogRetention;

/// <summary>
/// DTO pro result dotazu sp_MSforeachtable
/// </summary>
public class TableSizeInfoDTO
{
    /// <summary>
    /// Jméno tabulky
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Zabráno místa v KB pro data
    /// </summary>
    public required string Data { get; set; }

    /// <summary>
    /// Celková velikost tabulky v KB
    /// </summary>
    /// <remarks>
    /// Přímá konverze řetězce
    /// </remarks>
    public double TotalTableSizeInKB { get; set; }

    /// <summary>
    /// Rezervováno místa pro tabulku v KB
    /// </summary>
    public string? Reserved { get; set; }

    /// <summary>
    /// Zabráno místa v KB indexem
    /// </summary>
    public string? Index_size { get; set; }

    /// <summary>
    /// Nevyužíto místa v KB
    /// </summary>
    public string? Unused { get; set; }

    /// <summary>
    /// Počet záznamů v tabulce
    /// </summary>
    public required string Rows { get; set; }

    /// <summary>
    /// Počet záznamů v tabulce
    /// </summary>
    public double RowCount { get; set; }

    /// <summary>
    /// Celková velikost tabulky v KB
    /// </summary>
    /// <remarks>
    /// Real konverze do MB
    /// </remarks>
    public double TotalTableSizeInMB { get; set; }
}
