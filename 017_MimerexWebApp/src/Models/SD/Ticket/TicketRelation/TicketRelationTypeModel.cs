/*
 * Ticket relation type data: begin and end names with localized forms, flags for cyclic,
 * directional and one-to-many relations, menu order and a behavior id.
 */
using Mimerex.WebApp.Models.Database;

namespace Mimerex.WebApp.Models.SD.Ticket.TicketRelation
{
    public class TicketRelationTypeModel
    {
        public string BeginName { get; set; }
        public int? CustomField1 { get; set; }
        public bool Cyclic { get; set; }
        public bool Directional { get; set; }
        public string EndName { get; set; }
        public int Id { get; set; }
        public int MenuOrder { get; set; }
        public bool OneToMany { get; set; }
        public int TicketRelationTypeBehaviorId { get; set; }
        public string LocalizedBeginName { get; set; }
        public string LocalizedEndName { get; set; }
    }
}
