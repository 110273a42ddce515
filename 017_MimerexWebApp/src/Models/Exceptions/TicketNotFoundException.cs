namespace Mimerex.WebApp.Models.Exceptions;

/// <summary>
/// The ticket with the given id does not exist (or was removed).
/// </summary>
public class TicketNotFoundException : Exception
{
    public int TicketId { get; }

    public TicketNotFoundException(int ticketId) : base(string.Format("Ticket {0} was not found.", ticketId))
    {
        TicketId = ticketId;
    }
}
