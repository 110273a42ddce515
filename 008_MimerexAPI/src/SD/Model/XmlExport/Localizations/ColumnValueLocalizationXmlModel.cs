/*
 * Localized short text for one column value, with the inherited LocaleId attribute.
 */
namespace Mimerex.API.SD.Model.XmlExport.Localizations
{
    public class ColumnValueLocalizationXmlModel : BaseLocalizationXmlModel
    {
        public int ColumnValueId { get; set; }
        public string? ColumnValueShort { get; set; }
    }
}
