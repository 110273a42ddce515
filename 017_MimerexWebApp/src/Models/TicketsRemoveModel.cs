/*
 * Removes the selected tickets through the ticket API on behalf of the current user, one at a
 * time. The ticket-id constructor loads only tickets that are not yet removed. An exception for
 * one ticket is ignored, and the loop goes on with the rest.
 */
using Mimerex.API.SD;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Service.SD;
using System;

namespace Mimerex.WebApp.Models
{
    public class TicketsRemoveModel : TicketsActionModel
    {
        #region constructors

        public TicketsRemoveModel()
            : base()
        {
        }

        public TicketsRemoveModel(string ticketIds)
            : base(ticketIds, FillTicketList.OnlyNotRemoved)
        {
        }
        #endregion
        public override void Execute()
        {

            if (TicketList.Count == 0)
            {
                // Uses the same filter as the ticket-id constructor, so already removed tickets
                // are not processed again.
                FillList(FillTicketList.OnlyNotRemoved);
            }

            foreach (var ticket in TicketList)
            {
                try
                {
                    API.SD.Ticket.Remove(ticket.iHdTicketId, PersonPrincipal.CurrentPersonId, API.SD.Ticket.RemoveFlags.None);
                }
                catch (Exception) { }

            }

        }
    }
}
