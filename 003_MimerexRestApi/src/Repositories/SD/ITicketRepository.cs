/*
 * Ticket reads: queries by parameters, ids of a person's last seen tickets capped by top, next
 * states for a ticket in a locale, a ticket id from an internet message id plus its creation
 * DateTime, whether a message already belongs to a ticket, and recent communication ids for a
 * sender, capped by top.
 */
using Mimerex.Rest.Api.Models.Common;
using Mimerex.Rest.Api.Models.SD;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Rest.Api.Repositories.SD
{
    public interface ITicketRepository
    {
        Task<IEnumerable<QueryResult<Ticket>>> GetByParamsAsync(IQueryParams queryParams, CancellationToken cancellationToken);
        Task<IEnumerable<int>> GetLastSeenTickets(int personId, int top);
        Task<IEnumerable<NextTicketState>> GetNextStatesForTicket(int ticketId, int localeId, CancellationToken cancellationToken);
        Task<int> GetIdFromInternetMessageId(string internetMessageId, System.DateTime dateTimeCreated, CancellationToken cancellationToken);
        Task<bool> CheckForMessageInTicket(int ticketId, string internetMessageId, CancellationToken cancellationToken);
        Task<IEnumerable<int>> GetRecentCommunication(string senderEmail, int top, int senderPersonId, CancellationToken cancellationToken);
    }
}
