/*
 * Carries optional ticket, object and requester ids for adding an object to a ticket.
 */
namespace Mimerex.WebApp.ViewModels.SD.Ticket.TicketObject
{
    public class AddTicketObjectViewModel
    {
        public int? TicketId { get; set; }
        public int? ObjectId { get; set; }
        public int? RequesterId { get; set; }
    }
}
