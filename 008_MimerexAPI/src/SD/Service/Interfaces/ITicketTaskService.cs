/*
 * Declares the operations on tasks attached to tickets: lookup by task or by ticket, creation,
 * update, removal, display order, completion and reopening, due dates, and two counts over the
 * last twelve months. Most members are asynchronous and take an optional cancellation token.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Service.Interfaces;


using TicketTask = Mimerex.API.Common.Model.Database.TicketTask;
public interface ITicketTaskService
{
    Task<TicketTask?> GetByIdAsync(int taskId, CancellationToken cancellationToken = default);
    Task<IEnumerable<TicketTask>> GetAllForTicketAsync(int ticketId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Synchronous counterpart of GetAllForTicketAsync, without a cancellation token.
    /// </summary>
    IEnumerable<TicketTask> GetAllForTicket(int ticketId);
    Task<int> CreateAsync(TicketTask ticketTask, CancellationToken cancellationToken = default);
    Task UpdateAsync(TicketTask ticketTask, CancellationToken cancellationToken = default);
    Task RemoveAsync(int taskId, CancellationToken cancellationToken = default);
    Task SetDisplayOrderAsync(int taskId, int displayOrder, CancellationToken cancellationToken = default);
    Task CompleteAsync(int taskId, CancellationToken cancellationToken = default);
    Task ReopenAsync(int taskId, CancellationToken cancellationToken = default);
    Task<int> GetTicketCountWithTasksInLast12MonthsAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike its neighbours, this token has no default value, so every caller must pass one.
    /// </summary>
    Task<int> GetTicketCountWithTaskDueDateWithinLast12MonthsAsync(CancellationToken cancellationToken);
    /// <summary>
    /// The nullable parameter lets callers pass null as the due date.
    /// </summary>
    Task SetDueDateAsync(int taskId, DateTime? dueDate, CancellationToken cancellationToken = default);
    /// <summary>
    /// Keyed by ticket id rather than task id, and synchronous.
    /// </summary>
    DateTime? GetCurrentDueDate(int ticketId);
}
