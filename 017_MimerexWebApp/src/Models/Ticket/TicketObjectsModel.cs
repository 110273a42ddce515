/*
 * Pairs ticket details with a grid of that ticket's objects, which is built for the ticket's id
 * and has its state loaded at construction.
 */
namespace Mimerex.WebApp.Models.Ticket
{
    public class TicketObjectsModel
    {
        public TicketObjectsGrid Grid { get; private set; }
        public TicketDetailsModel Ticket { get; set; }

        public TicketObjectsModel(TicketDetailsModel model)
        {
            this.Ticket = model;
            this.Grid = new TicketObjectsGrid(model.iHdTicketId);
            this.Grid.LoadState();
        }
    }
}
