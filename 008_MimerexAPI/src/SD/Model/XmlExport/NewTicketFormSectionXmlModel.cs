/*
 * XML record for a new-ticket form section with name, expand flag and order. Its localizations
 * serialize as NewTicketFormSectionLocalization items, and id stays out of the XML.
 */
using Mimerex.API.SD.Model.XmlExport.Localizations;
using System.Xml.Serialization;

namespace Mimerex.API.SD.Model.XmlExport
{
    public class NewTicketFormSectionXmlModel
    {
        [XmlIgnore]
        public int id { get; set; }
        public string Name { get; set; }
        public bool Expand { get; set; }
        public int Order { get; set; }

        [XmlArrayItem("NewTicketFormSectionLocalization")]
        public TicketFormSectionLocalizationXmlModel[] FormSectionLocalizations { get; set; } = [];
    }
}
