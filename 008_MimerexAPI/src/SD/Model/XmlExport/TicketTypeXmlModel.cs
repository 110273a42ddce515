/*
 * Ticket type as an XML element, nesting its columns, states and localizations in named item
 * arrays that default to empty.
 */
using Mimerex.API.SD.Model.XmlExport.Localizations;
using System.Xml.Serialization;

namespace Mimerex.API.SD.Model.XmlExport
{
    public class TicketTypeXmlModel
    {
        /// <summary>
        /// NewTicketTypeId and NewlyImported are left out of the XML, so after deserialization they
        /// are 0 and false and hold only what code sets.
        /// </summary>
        [XmlIgnore]
        public int NewTicketTypeId { get; set; }
        [XmlIgnore]
        public bool NewlyImported { get; set; }
        [XmlAttribute]
        public int id { get; set; }
        public string TicketType { get; set; }
        public string Description { get; set; }
        public int TicketTypeBehaviorId { get; set; }
        [XmlArrayItem("TicketTypeColumn")]
        public TicketTypeColumnXmlModel[] Columns { get; set; } = [];
        [XmlArrayItem("TicketState")]
        public TicketStateXmlModel[] TicketStates { get; set; } = [];
        [XmlArrayItem("TicketTypeLocalization")]
        public TicketTypeLocalizationXmlModel[] TicketTypeLocalizations { get; set; } = [];
        public double? BackResolveDeadlineHours { get; set; }
        public int TicketTypeNodeHealthImpactId { get; set; }
    }
}
