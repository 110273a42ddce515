/*
 * Ticket template for XML with its column values and documents; NewTicketTemplateId is left out of
 * the XML, while Id is written as an element, not an attribute.
 */
using System.Xml.Serialization;

namespace Mimerex.API.SD.Model.XmlExport
{
    public class TicketTemplateXmlModel
    {
        [XmlIgnore]
        public int NewTicketTemplateId { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public int HdSectionId { get; set; }
        public string Description { get; set; }
        [XmlArrayItem("ColumnValue")]
        public TemplateColumnValueXmlModel[] ColumnValues { get; set; } = [];
        [XmlArrayItem("Document")]
        public DocumentXmlModel[] Documents { get; set; } = [];
    }
}
