/*
 * Declares the ticket operations the API relies on. The reads take query parameters and a
 * cancellation token, and return tickets wrapped in QueryResult. The writes create, update, link,
 * reassign or change the state of a ticket identified by an integer key. Several writes are
 * synchronous, while most reads are asynchronous.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.Rest.Api.Models.Common;
using Mimerex.Rest.Api.Models.SD;
using Microsoft.AspNet.OData;

namespace Mimerex.Rest.Api.Services.SD
{
    public interface ITicketService
    {
        Task<IEnumerable<QueryResult<Ticket>>> GetByParamsAsync(IQueryParams queryParams, CancellationToken cancellationToken);
        Task<IEnumerable<QueryResult<Ticket>>> GetLastSeenTickets(ODataQueryParams queryParams, CancellationToken cancellationToken);
        Task<Ticket> GetById(IQueryParams queryParams, CancellationToken cancellationToken);
        Task<Ticket> Create(CreateTicket ticket);
        /// <summary>
        /// Delta records only the properties the client actually set, so an implementation can
        /// apply a partial update; the target ticket id is passed separately.
        /// </summary>
        Task Update(Delta<UpdateTicket> ticket, int ticketId);
        void ChangeSolver(int key, ChangeSolver solver);
        bool ChangeState(int key, ChangeState state);
        Task<IEnumerable<QueryResult<TicketLink>>> GetLinks(int key);
        Task CreateLink(int ticketId, TicketLink link);
        bool TicketExists(int ticketId);
        Task ChangeService(int key, ChangeService service);
        void CreateLinkToObject(int key, TicketObjectLink link);
        Task<IEnumerable<NextTicketState>> GetNextStatesForTicket(int ticketId, CancellationToken cancellationToken);
        void ChangeDueDate(int ticketId, ChangeDueDate dueDate);

        /// <summary>
        /// Narrows the usual query parameters further by the sender's email address.
        /// </summary>
        Task<IEnumerable<QueryResult<Ticket>>> GetRecentCommunication(string senderEmail, IQueryParams queryParams, CancellationToken cancellationToken);

        Task<IEnumerable<QueryResult<Ticket>>> GetTicketsTo(ODataQueryParams odataPrms,string filterType, CancellationToken cancellationToken);
    }
}
