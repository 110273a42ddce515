/*
 * Localized texts for a help desk section: keywords, short name, description, HTML description and
 * the names of its objects and description fields, each optional, with LocaleId as an attribute.
 */
namespace Mimerex.API.SD.Model.XmlExport.Localizations
{
    public class HdSectionLocalizationXmlModel : BaseLocalizationXmlModel
    {
        public string? HdSectionKeywords { get; set; }
        public string? HdSectionShort { get; set; }
        public string? HdSectionDesc { get; set; }
        public string? DescriptionHtml { get; set; }
        public string? ObjectsFieldName { get; set; }
        public string? DescriptionFieldName { get; set; }
    }
}
