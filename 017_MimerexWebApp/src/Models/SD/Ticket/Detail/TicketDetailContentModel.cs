/*
 * Content model for a ticket detail; holds the ticket data and supplies a plain base tab detail.
 */
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Detail;

namespace Mimerex.WebApp.Models.SD.Ticket.Detail
{
    public class TicketDetailContentModel : DetailBaseContentModel
    {
        public TicketDetailsModel TicketModel { get; set; }

        /// <summary>
        /// Returns a new base tab detail, not a ticket-specific one, on every call.
        /// </summary>
        public override DetailBaseTabDetailModel LoadTabDetail()
        {
            return new DetailBaseTabDetailModel();
        }
    }
}
