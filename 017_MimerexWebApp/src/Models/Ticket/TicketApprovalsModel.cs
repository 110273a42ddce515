/*
 * Pairs a ticket's details with its approvals grid, which is built for that ticket's id and has
 * its saved state loaded on construction.
 */
using Mimerex.API;
using Mimerex.WebApp.Models.Grid;

namespace Mimerex.WebApp.Models.Ticket
{
    public class TicketApprovalsModel
    {
        public TicketApprovalsGrid Grid { get; private set; }
        public TicketDetailsModel Ticket { get; set; } = null!;
        

        public TicketApprovalsModel(TicketDetailsModel model)
        {
            Ticket = model;
            Grid = new TicketApprovalsGrid(model.iHdTicketId);
            Grid.LoadState();
        }
    }
}
