/*
 * Bundles a ticket's detail, log and header models so that one view can take them as a single
 * model.
 */
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.SD.Ticket.Detail;

namespace Mimerex.WebApp.ViewModels.SD.Ticket;

public class GuestTicketDetailViewModel
{

    public TicketDetailsModel Ticket { get; set; }

    public TicketLogModel LogModel { get; set; }

    public TicketDetailHeaderModel Header { get; set; }
}
