using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.SD.Act;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.SD.Ticket.Interfaces;

/// <summary>
/// Action log of a ticket, including its search and tail.
/// </summary>
public interface ITicketLogService
{
    /// <summary>
    /// Builds the log model for the ticket. Query and person are optional.
    /// </summary>
    Task<TicketLogModel> GetTicketLogModelAsync(TicketDetailsModel ticket, string query = null, tPerson person = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// The log from offset start on: all of it with showAll, else the rows unread asks for.
    /// </summary>
    Task<TicketLogModel> GetTicketLogPageAsync(TicketDetailsModel ticket, int start, bool showAll, UnreadPaginationParams unread, CancellationToken cancellationToken = default);

    /// <summary>
    /// Searches the ticket log for the query, starting at offset start.
    /// </summary>
    Task<IEnumerable<object>> SearchLogAsync(int ticketId, string query, int start, tPerson person, CancellationToken cancellationToken);

    /// <summary>
    /// Loads action log tail information for a ticket
    /// </summary>
    /// <param name="ticket">Ticket</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Action log tail information</returns>
    Task<TicketLogTailInfo> GetLogTailInfoAsync(TicketDetailsModel ticket, CancellationToken cancellationToken = default);
}
