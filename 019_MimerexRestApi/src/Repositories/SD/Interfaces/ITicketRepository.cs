/*
 * Declares ticket queries, next states for a ticket, lookups that match mail messages to tickets,
 * the creator id, a custom-column check, and two methods that return query text.
 */
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;

namespace Mimerex.RestApi.Repositories.SD.Interfaces;

public interface ITicketRepository
{
    Task<IEnumerable<QueryResult<Ticket>>> GetByParamsAsync(IQueryParams queryParams, IEnumerable<int> similarTicketIds, CancellationToken cancellationToken);
    /// <summary>
    /// Returns a string, not rows, and takes no parameters; the same holds for
    /// GetRecentCommunicationQuery.
    /// </summary>
    string GetLastSeenTicketsQuery();
    Task<IEnumerable<NextTicketState>> GetNextStatesForTicket(int ticketId, int localeId, int personId, CancellationToken cancellationToken);
    /// <summary>
    /// Matches a ticket by internet message id together with a creation DateTime.
    /// </summary>
    Task<int> GetIdFromInternetMessageIdAsync(string internetMessageId, DateTime dateTimeCreated, CancellationToken cancellationToken);
    Task<bool> CheckForMessageInTicketAsync(int ticketId, string internetMessageId, CancellationToken cancellationToken);
    string GetRecentCommunicationQuery();
    Task<int> GetCreatorId(int ticketId);
    bool ShowCustomColumns(int ticketId, int personId);
}
