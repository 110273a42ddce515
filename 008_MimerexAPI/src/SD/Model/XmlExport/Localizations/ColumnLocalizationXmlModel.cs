/*
 * Localized title and description for a column, keyed by ColumnId plus the inherited LocaleId
 * attribute.
 */
namespace Mimerex.API.SD.Model.XmlExport.Localizations
{
    public class ColumnLocalizationXmlModel : BaseLocalizationXmlModel
    {
        public int ColumnId { get; set; }
        public string? Title { get; set; }
        public string? Description { get; set; }
    }
}
