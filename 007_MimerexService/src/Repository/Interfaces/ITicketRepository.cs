using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Repository.Interfaces
{
    /// <summary>
    /// Data access for tickets: reopening, vectors, full-text search, SLA hours and
    /// waiting-for-email state.
    /// </summary>
    public interface ITicketRepository
    {
        /// <summary>
        /// Returns an int result rather than a bool, so callers must read its meaning from the
        /// query, not treat it as a flag.
        /// </summary>
        Task<int> CanUserReopenTicketAsync(int ticketId, int fromPersonId, string fromEmail, CancellationToken cancellationToken);

        /// <summary>
        /// Retrieves IDs of tickets in a specified ServiceDesk section that need assistant vector computation.
        /// </summary>
        /// <param name="sectionId">The ID of the ServiceDesk section.</param>
        /// <param name="count">Maximum number of tickets to return.</param>
        /// <returns>A sequence of ticket IDs.</returns>
        Task<IEnumerable<int>> GetTicketsToCalculateAssistantVectors(int sectionId, int count, CancellationToken cancellationToken);

        /// <summary>
        /// Retrieves IDs of tickets that currently need vector computation for their name.
        /// </summary>
        /// <param name="maxCount">The maximum number of tickets to retrieve in a single call.</param>
        /// <param name="maxTicketCount">The count of tickets in the table that must meet criteria to trigger recomputation</param>
        /// <param name="maxOld">Max DateUpdated</param>
        /// <returns>A list of ticket IDs.</returns>
        Task<IEnumerable<int>> GetTicketsToCalculateDescriptionVectorsAsync(int maxCount, int maxTicketCount, DateTime maxOld, CancellationToken cancellationToken);

        /// <summary>
        /// Refreshes the full-text search data for tickets.
        /// </summary>
        Task UpdateFtsAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Recomputes ticket hours against the current target; forceAll makes it include every
        /// ticket, not only those that are due.
        /// </summary>
        Task UpdateTicketHoursToCurrentTargetAsync(bool forceAll, CancellationToken cancellationToken);

        /// <summary>
        /// Updates the waiting-for-email state of a ticket after mail arrives from fromEmail.
        /// </summary>
        Task UpdateWaitingForEmailAsync(int ticketId, string fromEmail, CancellationToken cancellationToken);
    }
}
