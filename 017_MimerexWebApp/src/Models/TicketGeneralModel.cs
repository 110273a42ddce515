/*
 * Holds the ticket detail model for the general view, storing the given model as it is.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Detail;

using Microsoft.AspNetCore.Http;

namespace Mimerex.WebApp.Models
{
    public class TicketGeneralModel
    {
        public TicketDetailsModel Ticket { get; set; }

        public TicketGeneralModel(TicketDetailsModel model, HttpContext ctx)
        {
            this.Ticket = model;
        }
    }
}
