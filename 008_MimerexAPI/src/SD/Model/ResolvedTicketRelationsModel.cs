/*
 * Carries two ticket ids, a relation type id, and each ticket's message tag and name as one flat
 * record with no behavior.
 */
namespace Mimerex.API.SD.Model
{
    public class ResolvedTicketRelationsModel
    {
        public int BeginTicketId { get; set; }
        public int EndTicketId { get; set; }
        public int RelationTypeId { get; set; }
        public string RelatedTicketMessageTag { get; set; }
        public string ResolvedTicketMessageTag { get; set; }
        public string RelatedTicketName { get; set; }
        public string ResolvedTicketName { get; set; }
    }
}
