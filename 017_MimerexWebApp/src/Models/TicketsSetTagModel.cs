/*
 * Applies a single tag type to all selected tickets for the current user through one
 * TicketsService call.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Service.SD;
using System.Linq;

namespace Mimerex.WebApp.Models
{
    public class TicketsSetTagModel : TicketsActionModel
    {
        #region constructors

        public TicketsSetTagModel()
            : base()
        {
        }
        #endregion
         
        /// <summary>
        /// Passed to the service as it is, null included.
        /// </summary>
        public int? TicketTagTypeId { get; set; }

        public TicketsSetTagModel(string ticketIds, int? ticketTagTypeId)
            : base(ticketIds, FillTicketList.All)
        {
            TicketTagTypeId = ticketTagTypeId;
        }

        public override void Execute()
        {

            // After the parameterless constructor the list is empty; it is then filled with all
            // tickets, removed ones included.
            if (!TicketList.Any())
                FillList(FillTicketList.All);

            // The service is called only when at least one ticket was found.
            if (TicketList.Any())
            {
                var ticketsService = new TicketsService();
                ticketsService.SetTag(PersonPrincipal.CurrentPersonId, TicketTagTypeId, TicketList.Select(x => x.iHdTicketId));
            }

        }


      
    }
}
