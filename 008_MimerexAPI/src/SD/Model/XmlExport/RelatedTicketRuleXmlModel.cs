/*
 * XML record of a related-ticket rule. Its id is an attribute; template, relation type, direction,
 * name and description templates, requester mode and column, and an SQL condition are elements.
 * Its columns are written as RelatedTicketRuleColumn items.
 */
using System.Xml.Serialization;

namespace Mimerex.API.SD.Model.XmlExport
{
    public class RelatedTicketRuleXmlModel
    {
        /// <summary>
        /// Kept out of the XML.
        /// </summary>
        [XmlIgnore]
        public int NewRelatedTicketRuleId { get; set; }

        [XmlAttribute]
        public int id { get; set; }
        public int TicketTemplateId { get; set; }
        public int TicketRelationTypeId { get; set; }
        public bool InDirection { get; set; }
        public string TicketNameTemplate { get; set; }
        public string TicketDescriptionTemplate { get; set; }
        public int RelatedTicketRuleRequesterModeId { get; set; }
        public int? RequesterColumnId { get; set; }
        public string SqlCondition { get; set; }


        [XmlArrayItem("RelatedTicketRuleColumn")]
        public RelatedTicketRuleColumnXmlModel[] RelatedTicketRuleColumns { get; set; } = [];
    }
}
