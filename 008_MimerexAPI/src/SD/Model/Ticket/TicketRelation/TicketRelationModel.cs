/*
 * Relation between a begin and an end ticket with a relation type and nullable relation id, plus a
 * list of relation type items, each carrying an id, names, a side, the other side's name, a
 * directional flag and a composite id.
 */
namespace Mimerex.API.SD.Model.Ticket.TicketRelation
{
    public class TicketRelationModel
    {
        public string? RelationBeginName { get; set; }
        public int RelationTypeId { get; set; }
        public int? RelationId { get; set; }
        public int? BeginTicketId { get; set; }
        public int? EndTicketId { get; set; }
        public string EndTicketName { get; set; }
        /// <summary>
        /// No initializer, so this stays null until assigned.
        /// </summary>
        public IEnumerable<TicketRelationTypeItemModel> RelationTypeItems { get; set; }
    }

    public class TicketRelationTypeItemModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string LocalizedName { get; set; }
        public int Side { get; set; }
        public string OtherSide { get; set; }
        public bool Directional { get; set; }
        public int CompositeId { get; set; }
    }
}
