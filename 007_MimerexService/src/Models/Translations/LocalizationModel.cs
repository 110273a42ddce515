namespace Mimerex.Service.Models.Translations;

/// <summary>
/// Used for importing or exporting records containing multilingual data (localization).
/// </summary>
public class LocalizationModel
{
	public int iRecordId { get; set; }
	public string sTable { get; set; } = string.Empty;
	public string sAttribute { get; set; } = string.Empty;
	public string? sValue { get; set; }
	public int iLocaleId { get; set; }
	public string? mLocalization { get; set; }
	/// <summary>
	/// AttributeKey is shared by every locale; RowKey adds the locale, e.g. "T|5|Name|1033".
	/// </summary>
	public string AttributeKey => $"{sTable}|{iRecordId}|{sAttribute}";
	public string RowKey => $"{sTable}|{iRecordId}|{sAttribute}|{iLocaleId}";
	public int MaxLenght { get; set; }
}
