/*
 * Builds the relations view for one ticket. The constructor stores the ticket and creates a
 * TicketRelationsGrid keyed by the ticket id. It loads that grid's saved state straight away, then
 * creates CustomColumns for the ticket and the current person. The Cust properties stay at their
 * defaults until set.
 */
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Settings;
using Microsoft.AspNetCore.Http;
using Mimerex.WebApp.Models.Ticket;

namespace Mimerex.WebApp.Models
{
    public class TicketRelationsModel
    {
        /// <summary>
        /// Settable only inside this class, so the grid is always the one built for the given
        /// ticket.
        /// </summary>
        public TicketRelationsGrid Grid { get; private set; }
        public TicketDetailsModel Ticket { get; set; }
        public int CustInt { get; set; }
        public double CustFloat { get; set; }
        public bool CustBit { get; set; }
        public System.DateTime? CustDT { get; set; }
        public string CustStringSingle { get; set; }
        public string CustStringMulti { get; set; }
        public CustomColumns cc { get; set; }

        public TicketRelationsModel(TicketDetailsModel model, HttpContext ctx)
        {
            Ticket = model;
            Grid = new TicketRelationsGrid(model.iHdTicketId);
            // Loaded before the model is returned, so the view receives a grid with its saved
            // state already applied.
            Grid.LoadState();

            cc = new CustomColumns(model.iHdTicketId, PersonPrincipal.CurrentPersonId);
        }
    }
}
