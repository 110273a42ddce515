/*
 * XML record for a ticket-state form section with name, expand flag and order. Localizations
 * serialize as TicketStatusTransitionFormSectionLocalization items, and Id is left out of the XML.
 */
using Mimerex.API.SD.Model.XmlExport.Localizations;
using System.Xml.Serialization;

namespace Mimerex.API.SD.Model.XmlExport
{
    public class TicketStateFormSectionXmlModel
    {
        [XmlIgnore]
        public int Id { get; set; }
        public string Name { get; set; }
        public bool Expand { get; set; }
        public int Order { get; set; }

        [XmlArrayItem("TicketStatusTransitionFormSectionLocalization")]
        public TicketFormSectionLocalizationXmlModel[] FormSectionLocalizations { get; set; } = [];
    }
}
