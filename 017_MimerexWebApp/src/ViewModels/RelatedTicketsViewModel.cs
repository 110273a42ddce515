/*
 * Holds a ticket id and a raw object id string; the constructor sets only the object ids, leaving
 * TicketId at 0.
 */
using Mimerex.WebApp.Infrastructure;

namespace Mimerex.WebApp.ViewModels
{
    public class RelatedTicketsViewModel
    {
        public int TicketId { get; set; }

        public string ObjectIds { get; set; }

        public RelatedTicketsViewModel()
        {

        }

        public RelatedTicketsViewModel(string objectIds)
        {
            ObjectIds = objectIds;
        }
    }
}
