/*
 * Reference to one column of a ticket type, written as a ColumnId attribute.
 */
using System.Xml.Serialization;

namespace Mimerex.API.SD.Model.XmlExport
{
    public class TicketTypeColumnXmlModel
    {
        [XmlAttribute]
        public int ColumnId { get; set; }
    }
}
