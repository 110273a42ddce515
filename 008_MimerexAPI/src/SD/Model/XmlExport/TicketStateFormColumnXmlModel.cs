/*
 * XML record placing one column on a ticket-state form, with its order, required flag and optional
 * Column.
 */
using System.Xml.Serialization;

namespace Mimerex.API.SD.Model.XmlExport
{
    public class TicketStateFormColumnXmlModel
    {
        public int ColumnId { get; set; }
        public int Order { get; set; }
        public bool Required { get; set; }
        public int? Column { get; set; }
    }
}
