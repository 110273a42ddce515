/*
 * XML record for a text block on a ticket-state form, with order, column, span and HTML text.
 * Localizations are written as TicketStatusTransitionFormTextBlockLocalization items, and Id stays
 * out of the XML.
 */
using Mimerex.API.SD.Model.XmlExport.Localizations;
using System.Xml.Serialization;

namespace Mimerex.API.SD.Model.XmlExport
{
    public class TicketStateFormTextBlockXmlModel
    {
        [XmlIgnore]
        public int Id { get; set; }
        public int Order { get; set; }
        public int? Column { get; set; }
        public int? ColSpan { get; set; }
        public string TextHtml { get; set; }

        [XmlArrayItem("TicketStatusTransitionFormTextBlockLocalization")]
        public TicketFormTextBlockLocalizationXmlModel[] FormTextBlockLocalizations { get; set; } = [];
    }
}
