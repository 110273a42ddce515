using Mimerex.WebApp.Models.Database;

namespace Mimerex.WebApp.Models.SD.Ticket;

/// <summary>
/// Result of opening a ticket through guest access.
/// </summary>
public class GuestTicketAccessModel
{
    /// <summary>
    /// Ticket does not exist
    /// </summary>
    public bool NotFound { get; set; }
    /// <summary>
    /// There is login account, which the ticket belongs to, is it better
    /// to redirect user to default ticket detail.
    /// </summary>
    public int? RedirectToTicketId { get; set; }
    public TicketDetailsModel? TicketDetails { get; set; }
    public tPerson? GuestPerson { get; set; }
}
