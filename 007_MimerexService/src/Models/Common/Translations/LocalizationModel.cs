/*
 * Two shapes of translatable configuration values. LocalizationModel mirrors a localization row
 * keyed by record, table, attribute and locale. ConfigurationDataModel carries the same value plus
 * its translation, the localization id and a NeedsUpdate flag. Both carry a MaxLenght limit.
 */
namespace Mimerex.Service.Models.Common.Translations;

public class LocalizationModel
{
    public int iRecordId { get; set; }
    public string sTable { get; set; } = null!;
    public string sAttribute { get; set; } = null!;
    public string? sValue { get; set; }
    public int iLocaleId { get; set; }
    public string? mLocalization { get; set; }

    public int MaxLenght { get; set; }
}

public class ConfigurationDataModel
{
    public int RecordId { get; set; }
    public string Table { get; set; } = null!;
    public string Attribute { get; set; } = null!;
    public string? Value { get; set; }
    public int LocaleId { get; set; }
    public bool NeedsUpdate { get; set; }
    public string? Translation { get; set; }
    public int LocalizationId { get; set; }

    public int MaxLenght { get; set; }
}
