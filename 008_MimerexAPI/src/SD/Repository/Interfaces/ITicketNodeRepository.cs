using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Model;

namespace Mimerex.API.SD.Repository.Interfaces
{
    /// <summary>
    /// Represents repository handling database layer of <see cref="tHdTicketNode"/> objects.
    /// </summary>
    public interface ITicketNodeRepository
    {
        /// <summary>
        /// Gets list of linked nodes for ticketId.
        /// </summary>
        /// <param name="ticketId">Id of ticket</param>
        /// <returns>Ids of linked nodes</returns>
        IEnumerable<int> GetLinkedNodes(int ticketId);

        /// <summary>
        /// Gets list of linked tickets for nodeId.
        /// </summary>
        /// <param name="nodeId">Id of node</param>
        /// <returns>Ids of linked tickets</returns>
        IEnumerable<int> GetLinkedTickets(int nodeId);

        /// <summary>Creates new record in tHdTicketNode table.</summary>
        /// <param name="ticketId">Id of ticket to link</param>
        /// <param name="nodeId">Id of node to link</param>
        /// <param name="createdByPersonId">Id of person who creates link</param>
        /// <returns>Boolean result of operation</returns>
        bool Create(int ticketId, int nodeId, int createdByPersonId);

        /// <summary>
        /// Removes TicketNode by ticketId and nodeIds.
        /// </summary>
        /// <param name="ticketId">Id of ticket</param>
        /// <param name="nodeIds">IDs of nodes</param>
        /// <param name="removedbyPersonId">Person who removed node from ticket</param>
        bool RemoveByNodeIds(int ticketId, IEnumerable<int> nodeIds, int removedbyPersonId);

        /// <summary>
        /// Removes TicketNodes by IDs.
        /// </summary>
        /// <param name="ticketNodeIds">IDs of ticket nodes</param>
        /// <param name="removedbyPersonId">Person who removes nodes from tickets</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>Boolean result of operation</returns>
        Task<bool> RemoveByIdsAsync(IEnumerable<int> ticketNodeIds, int removedbyPersonId, CancellationToken cancellationToken);

        /// <summary>
        /// Removes TicketNode by ticketIds.
        /// </summary>
        /// <param name="ticketIds">Ids of tickets</param>
        /// <param name="nodeId">ID of node</param>
        /// <param name="removedbyPersonId">Person who removes node from ticket</param>
        bool RemoveByTicketIds(IEnumerable<int> ticketIds, int nodeId, int removedbyPersonId);

        /// <summary>Deletes node connection by provided ticket id.</summary>
        /// <param name="ticketId">Ticket id</param>
        void DeleteByTicketId(int ticketId);

        /// <summary>
        /// Switches ticket node link.
        /// </summary>
        /// <param name="sourceTicketId">Ticket which should be switched</param>
        /// <param name="destinationTicketId">Ticket which is link destination of sourceTicket</param>
        /// <returns>Result of the node switch</returns>
        MergeTicketsNodesModel SwitchTicketNode(int sourceTicketId, int destinationTicketId);

        /// <summary>
        /// Removes TicketNodes by IDs.
        /// </summary>
        /// <param name="ticketNodeIds">IDs of ticket nodes</param>
        /// <param name="removedbyPersonId">Person who removes nodes from tickets</param>
        /// <returns>Boolean result of operation</returns>
        bool RemoveByIds(IEnumerable<int> ticketNodeIds, int removedbyPersonId);

        /// <summary>Creates new record in tHdTicketNode table.</summary>
        /// <param name="ticketId">Id of ticket to link</param>
        /// <param name="nodeId">Id of node to link</param>
        /// <param name="createdByPersonId">Id of person who creates link</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>True if ticket node record was created, otherwise false</returns>
        Task<bool> CreateAsync(int ticketId, int nodeId, int createdByPersonId, CancellationToken cancellationToken);

        /// <summary>
        /// Creates log records of connection node about connecting Node.
        /// </summary>
        /// <param name="ticketId">ID of ticket</param>
        /// <param name="nodeId">ID of node</param>
        /// <param name="personId">PersonId of who connected</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>Task</returns>
        Task LogNewAsync(int ticketId, int nodeId, int personId, CancellationToken cancellationToken);

        /// <summary>Creates log records of connection node about connecting Node.</summary>
        /// <param name="ticketId">Ticket ID</param>
        /// <param name="nodeIds">Node IDs</param>
        /// <param name="personId">PersonId</param>
        void LogNew(int ticketId, IEnumerable<int> nodeIds, int personId);

        /// <summary>Creates log records of connection node about disconnecting Node.</summary>
        /// <param name="ticketId">Ticket ID</param>
        /// <param name="nodeIds">Node IDs</param>
        /// <param name="personId">PersonId</param>
        void LogDeleted(int ticketId, IEnumerable<int> nodeIds, int personId);

        /// <summary>Creates log records of connection node about disconnecting Node.</summary>
        /// <param name="ticketIds">Ticket IDs</param>
        /// <param name="nodeId">Node ID</param>
        /// <param name="personId">Person ID</param>
        void LogDeleted(IEnumerable<int> ticketIds, int nodeId, int personId);

        /// <summary>Creates log records of connection node about disconnecting Node.</summary>
        /// <param name="ticketNodeIds">Ticket IDs</param>
        /// <param name="personId">Person ID</param>
        void LogDeleted(IEnumerable<int> ticketNodeIds, int personId);

        /// <summary>Log Deleted relations.</summary>
        /// <param name="ticketNodeIds">Id of tickets</param>
        /// <param name="personId">Person id</param>
        /// <param name="cancellationToken">Cancellation token</param>
        Task LogDeletedAsync(IEnumerable<int> ticketNodeIds, int personId, CancellationToken cancellationToken);
    }
}
