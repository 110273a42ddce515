/*
 * Ticket detail header model that carries the ticket data and a custom workflow value but loads no
 * tabs.
 */
using System.Collections.Generic;
using Mimerex.API.SD;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.ViewModels.SD.Ticket;
using Microsoft.Extensions.Configuration;
using Mimerex.API.Utils;



namespace Mimerex.WebApp.Models.SD.Ticket.Detail
{
    public class TicketHeaderDetailModel : DetailBaseHeaderModel
    {        
        public TicketDetailsModel TicketModel { get; set; }
        public int UseCustomWorkflow { get; set; }

        /// <summary>
        /// Ignores loadCustomTabs and always returns a new empty list.
        /// </summary>
        public override List<DetailBaseTabModel> LoadTabs(bool loadCustomTabs)
        {
            return new List<DetailBaseTabModel>();
        }
    }
}
