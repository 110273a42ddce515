/*
 * Holds ticket-list command state: a ticket id, a selection count, placement flags and ticket data
 * as a string.
 */
namespace Mimerex.WebApp.Models.Commands
{
    public class TicketIndexHelper
    {
        public int TicketId { get; set; }
        public int SelectedCount { get; set; }
        public bool IsRelationTicket { get; set; }
        public bool IsInDetail { get; set; }
        public bool IsInObjects { get; set; }
        public string TicketsData { get; set; }

        public TicketIndexHelper() { }

        /// <summary>
        /// Used for lists inside or outside a detail; TicketId stays 0 and SelectedCount is set to
        /// 0 explicitly.
        /// </summary>
        public TicketIndexHelper(bool isInDetail)
        {
            this.IsInDetail = isInDetail;
            this.SelectedCount = 0;
        }

        public TicketIndexHelper(int ticketId, int selectedCount, bool isInObjects)
        {
            this.TicketId = ticketId;
            this.SelectedCount = selectedCount;
            this.IsInObjects = isInObjects;
        }
    }
}
