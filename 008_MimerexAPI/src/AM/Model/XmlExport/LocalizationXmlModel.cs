/*
 * A localized string value paired with the numeric locale it belongs to.
 */
using System.Xml.Serialization;

namespace Mimerex.API.AM.Model.XmlExport
{
    public class LocalizationXmlModel
    {
        [XmlElement]
        public string LocalizedValue { get; set; }

        [XmlElement]
        public int LocaleId { get; set; }
    }
}
