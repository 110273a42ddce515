/*
 * XML record for a text block on a new-ticket form, tied to a section by SectionId, with HTML text
 * and placement values. Localizations are written as NewTicketFormTextBlockLocalization items, and
 * id is left out of the XML.
 */
using Mimerex.API.SD.Model.XmlExport.Localizations;
using System.Xml.Serialization;

namespace Mimerex.API.SD.Model.XmlExport
{
    public class NewTicketFormTextBlockXmlModel
    {
        [XmlIgnore]
        public int id { get; set; }
        public int Order { get; set; }
        public int SectionId { get; set; }
        public string TextHtml { get; set; }
        public int? Column { get; set; }
        public int? ColSpan { get; set; }

        [XmlArrayItem("NewTicketFormTextBlockLocalization")]
        public TicketFormTextBlockLocalizationXmlModel[] FormTextBlockLocalizations { get; set; } = [];
    }
}
