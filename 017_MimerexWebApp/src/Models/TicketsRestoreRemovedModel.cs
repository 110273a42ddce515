/*
 * Restores removed tickets through the ticket API for the current user, as the counterpart of
 * TicketsRemoveModel. Both the ticket-id constructor and Execute load only removed tickets. An
 * exception for one ticket is ignored, so the remaining tickets are still restored.
 */
using Mimerex.API.SD;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Service.SD;
using System;

namespace Mimerex.WebApp.Models
{
    public class TicketsRestoreRemovedModel : TicketsActionModel
    {
        #region constructors

        public TicketsRestoreRemovedModel()
            : base()
        {
        }

        public TicketsRestoreRemovedModel(string ticketIds)
            : base(ticketIds, FillTicketList.OnlyRemoved)
        {
        }
        #endregion
        public override void Execute()
        {

            if (TicketList.Count == 0)
            {
                FillList(FillTicketList.OnlyRemoved);
            }

            foreach (var ticket in TicketList)
            {
                try
                {
                    // Passes no removal flags, the same value the remove model uses.
                    API.SD.Ticket.RestoreRemoved(ticket.iHdTicketId, PersonPrincipal.CurrentPersonId, API.SD.Ticket.RemoveFlags.None);
                }
                catch (Exception) { }

            }

        }

    }
}
