using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;

namespace Mimerex.API.SD.Repository.Interfaces
{
    /// <summary>
    /// Represents repository handling database layer of <see cref="tHdTicketRelation"/> objects
    /// </summary>
    public interface ITicketRelationRepository
    {
        /// <summary>
        /// Creates ticket relation
        /// </summary>
        /// <param name="relation">Ticket relation</param>
        /// <returns>Identity</returns>
        int Create(TicketRelation relation);

        /// <summary>
        /// Indices of satisfaction with the constraint of absence of cyclical dependence.
        /// It is presumed that the combination <paramref name="relation"/> does not exist in the database.
        /// </summary>
        /// <param name="relation">Ticket relation</param>
        /// <returns>True index if constraint is satisfied.</returns>
        bool SatisfyCycleConstraint(TicketRelation relation);

        /// <summary>
        /// Indices of satisfaction with the constraint of maximum 1:N votes in the default setting.
        /// </summary>
        /// <param name="relation">Ticket relation</param>
        /// <returns>True index if constraint is satisfied.</returns>
        bool SatisfyOneToManyConstraint(TicketRelation relation);

        /// <summary>
        /// Indices satisfaction with the restraint by duplicity.
        /// </summary>
        /// <param name="relation">Ticket relation</param>
        /// <returns>True index if constraint is satisfied.</returns>
        bool SatisfyDuplicityConstraint(TicketRelation relation);

        /// <summary>
        /// Removes all tickets with o:n relation from all tickets ids.
        /// </summary>
        /// <param name="ticketsIds">List of tickets ids</param>
        void RemoveOneToManyRelationsFromTickets(IEnumerable<int> ticketsIds);

        /// <summary>Switches order of blocked- and child-ticket relations (swaps source and destination ticket IDs).</summary>
        /// <param name="sourceTicketId">Ticket which should be switched</param>
        /// <param name="destinationTicketId">Ticket which is link destination of sourceTicket</param>
        void SwitchOrder(int sourceTicketId, int destinationTicketId);

        /// <summary>Returns list of all ticket relations by given child ticket id.</summary>
        /// <param name="childTicketId">ID of child ticket</param>
        /// <returns>List of ticket relations</returns>
        IEnumerable<TicketRelation> GetByTicketId(int childTicketId);

        /// <summary>Gets all childs and blocked tickets from relations table by given resolved ticket id.</summary>
        /// <param name="resolvedTicketId">ID of resolved ticket</param>
        /// <returns>List of relations for specific resolved ticket</returns>
        IEnumerable<ResolvedTicketRelationsModel> GetTicketChildAndBlocksRelations(int resolvedTicketId);

        /// <summary>Gets open childs`o tickets by given ticket id.</summary>
        /// <param name="ticketId">Ticket ID</param>
        /// <returns>Count of all open child tickets for ticket</returns>
        int GetOpenChildTicketCount(int ticketId);

        /// <summary>Gets open childs`o tickets by given ticket id.</summary>
        /// <param name="ticketId">Ticket ID</param>
        /// <returns>Count of all open blocked child tickets for ticket</returns>
        int GetOpenBlockedTicketCount(int ticketId);

        /// <summary>
        /// Removes a certain ticket relation by relation id.
        /// </summary>
        /// <param name="id">Relation id.</param>
        /// <param name="personId">Person id by which the connection is removed.</param>
        /// <param name="cancellationToken">Cancellation token</param>
        Task RemoveAsync(int id, int personId, CancellationToken cancellationToken);

        /// <summary>
        /// Gets ticket relation by id.
        /// </summary>
        /// <param name="id">Ticket relation id.</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Ticket relation by id if exists</returns>
        Task<TicketRelation> GetAsync(int id, CancellationToken cancellationToken);

        /// <summary>
        /// Counts ticket relations.
        /// </summary>
        /// <param name="ticketId">The ticket ID evaluating its relation to requested relations.</param>
        /// <param name="personId">The person ID evaluating the ticket related to that person.</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Count of ticket relations.</returns>
        Task<int> GetCountAsync(int ticketId, int personId, CancellationToken cancellationToken);
    }
}
