/*
 * Base for localization records; LocaleId is written as an XML attribute, not an element.
 */
using System.Xml.Serialization;

namespace Mimerex.API.SD.Model.XmlExport.Localizations
{
    public class BaseLocalizationXmlModel
    {
        [XmlAttribute]
        public int LocaleId { get; set; }
    }
}
