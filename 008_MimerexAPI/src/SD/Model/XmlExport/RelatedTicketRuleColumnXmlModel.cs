/*
 * XML record holding one column id, written as an attribute.
 */
using System.Xml.Serialization;

namespace Mimerex.API.SD.Model.XmlExport
{
    public class RelatedTicketRuleColumnXmlModel
    {
        [XmlAttribute]
        public int ColumnId { get; set; }
    }
}
