namespace Mimerex.Service.Models.Translations;

/// <summary>
/// Used for importing or exporting records containing multilingual data (configurations)
/// </summary>
public class ConfigurationData
{
    /// <summary>
    /// A single translatable configuration value for one locale. NeedsUpdate marks it for writing
    /// back.
    /// </summary>
    public int RecordId { get; set; }
    public string? Table { get; set; }
    public string? Attribute { get; set; }
    public string? Value { get; set; }
    public int LocaleId { get; set; }
    public bool NeedsUpdate { get; set; }
    public string? Translation { get; set; }
    public int LocalizationId { get; set; }
    public int MaxLenght { get; set; }
}
