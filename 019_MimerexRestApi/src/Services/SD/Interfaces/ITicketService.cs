/*
 * Contract for ticket operations: async, cancellable queries that return Ticket items wrapped in
 * QueryResult; creation and partial update; and changes to the state, solver, service, due date,
 * approval and links of an existing ticket. Query methods take either IQueryParams or the concrete
 * ODataQueryParams. Several change methods are synchronous and return void, while ChangeState
 * alone among them reports a bool.
 */
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;
using Microsoft.AspNetCore.OData.Deltas;

namespace Mimerex.RestApi.Services.SD.Interfaces
{
    public interface ITicketService
    {
        Task<IEnumerable<QueryResult<Ticket>>> GetByParamsAsync(IQueryParams queryParams, CancellationToken cancellationToken);
        Task<IEnumerable<QueryResult<Ticket>>> GetLastSeenTickets(ODataQueryParams queryParams, CancellationToken cancellationToken);
        Task<Ticket> GetById(IQueryParams queryParams, CancellationToken cancellationToken);
        /// <summary>
        /// Returns the created ticket and its numeric ID together as a named tuple.
        /// </summary>
        Task<(Ticket Ticket, int TicketId)> Create(CreateTicket ticket);
        /// <summary>
        /// Delta from ASP.NET Core OData carries only the properties the client set, which gives
        /// patch-style partial updates.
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
        Task<IEnumerable<QueryResult<Ticket>>> GetRecentCommunication(string senderEmail, IQueryParams queryParams, CancellationToken cancellationToken);
        Task<IEnumerable<QueryResult<Ticket>>> GetTicketsTo(ODataQueryParams odataPrms, string filterType, CancellationToken cancellationToken);
        void MarkAsRead(int ticketId);
        void Approve(int ticketId, TicketApproval approval);
        void Reject(int ticketId, TicketApproval approval);
        Task<IEnumerable<QueryResult<Ticket>>> GetTicketsLinkedToObjectAsync(int objectId, ODataQueryParams queryParams, CancellationToken cancellationToken);
    }
}
