/*
 * Declares storage for ticket tasks, mostly asynchronous: lookups per task or per ticket, create,
 * update, remove, display ordering, current-task recalculation and two 12-month counts. Most
 * cancellation tokens default, but CreateAsync and UpdateAsync take none and the due-date count
 * requires one.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Repository.Interfaces
{
    using TicketTask = Mimerex.API.Common.Model.Database.TicketTask;

    public interface ITicketTaskRepository
    {
        Task<TicketTask> GetByIdAsync(int taskId, CancellationToken cancellationToken = default);

        Task<IEnumerable<TicketTask>> GetAllForTicketAsync(int ticketId, CancellationToken cancellationToken = default);

        IEnumerable<TicketTask> GetAllForTicket(int ticketId);

        Task CreateAsync(TicketTask task);

        Task UpdateAsync(TicketTask task);

        /// <summary>
        /// RemoveAsync takes a personId in addition to the task id.
        /// </summary>
        Task RemoveAsync(int taskId, int personId, CancellationToken cancellationToken = default);

        Task<bool> ExistsAsync(int taskId, CancellationToken cancellationToken = default);

        Task SetDisplayOrderAsync(int taskId, int displayOrder, CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns int?, so callers must handle a missing value before using it with
        /// SetDisplayOrderAsync.
        /// </summary>
        Task<int?> GetLastActiveDisplayOrderAsync(int ticketId, CancellationToken cancellationToken = default);

        Task<int> GetTicketCountWithTasksInLast12MonthsAsync(CancellationToken cancellationToken = default);

        Task RecalcCurrentTaskAsync(int ticketId, CancellationToken cancellationToken = default);

        Task<int> GetTicketCountWithTaskDueDateWithinLast12MonthsAsync(CancellationToken cancellationToken);

        /// <summary>
        /// One of the two synchronous members, alongside GetAllForTicket; it returns a nullable due
        /// date.
        /// </summary>
        DateTime? GetCurrentDueDate(int ticketId);
    }
}
