/*
 * Describes one ticket relation type offered for selection, with its localized name, the side it
 * takes, the name of the other side and a direction flag.
 */
namespace Mimerex.WebApp.ViewModels.SD.Ticket.TicketRelation
{
    public class TicketRelationTypeItemViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; } = null!;
        public string LocalizedName { get; set; } = null!;
        public int Side { get; set; }
        public string OtherSide { get; set; } = null!;
        public bool Directional { get; set; }
        public int CompositeId { get; set; }
    }
}
