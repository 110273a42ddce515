/*
 * Static facade for ticket tasks: each method wraps one ITicketTaskService call in a lambda and
 * hands it to ActionInvoker, which supplies the service instance and passes back the call's
 * result, so callers never resolve the service themselves. The async members pass their
 * cancellation token straight into the service call.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.SD;

public static class TicketTask
{
    /// <summary>
    /// The entity type is written fully qualified because, inside this class, the bare name
    /// TicketTask binds to the enclosing static class rather than to the database model.
    /// </summary>
    public static async Task<Common.Model.Database.TicketTask?> GetByIdAsync(int id, CancellationToken cancellationToken = default)
        => await ActionInvoker<ITicketTaskService>.InvokeActionAsync(async (service) => await service.GetByIdAsync(id, cancellationToken));

    public static async Task<IEnumerable<Common.Model.Database.TicketTask>> GetAllForTicketAsync(int ticketId, CancellationToken cancellationToken = default)
        => await ActionInvoker<ITicketTaskService>.InvokeActionAsync(async (service) => await service.GetAllForTicketAsync(ticketId, cancellationToken));

    /// <summary>
    /// This is the only synchronous member here, so it goes through InvokeAction instead of
    /// InvokeActionAsync and takes no cancellation token.
    /// </summary>
    public static IEnumerable<Common.Model.Database.TicketTask> GetAllForTicket(int ticketId)
        => ActionInvoker<ITicketTaskService>.InvokeAction((service) => service.GetAllForTicket(ticketId));

    public static async Task<int> CreateAsync(Common.Model.Database.TicketTask ticketTask, CancellationToken cancellationToken = default)
        => await ActionInvoker<ITicketTaskService>.InvokeActionAsync(async (service) => await service.CreateAsync(ticketTask, cancellationToken));

    public static async Task UpdateAsync(Common.Model.Database.TicketTask ticketTask, CancellationToken cancellationToken = default)
        => await ActionInvoker<ITicketTaskService>.InvokeActionAsync(async (service) => await service.UpdateAsync(ticketTask, cancellationToken));

    public static async Task RemoveAsync(int id, CancellationToken cancellationToken = default)
        => await ActionInvoker<ITicketTaskService>.InvokeActionAsync(async (service) => await service.RemoveAsync(id, cancellationToken));

    /// <summary>
    /// Forwards to the service's SetDisplayOrderAsync, passing the task id and order value
    /// unchanged with no range check at this level.
    /// </summary>
    public static async Task SetDisplayOrder(int taskId, int displayOrder, CancellationToken cancellationToken = default)
        => await ActionInvoker<ITicketTaskService>.InvokeActionAsync(async (service) => await service.SetDisplayOrderAsync(taskId, displayOrder, cancellationToken));

    public static async Task CompleteAsync(int taskId, CancellationToken cancellationToken = default)
        => await ActionInvoker<ITicketTaskService>.InvokeActionAsync(async (service) => await service.CompleteAsync(taskId, cancellationToken));

    public static async Task ReopenAsync(int taskId, CancellationToken cancellationToken = default)
        => await ActionInvoker<ITicketTaskService>.InvokeActionAsync(async (service) => await service.ReopenAsync(taskId, cancellationToken));

    /// <summary>
    /// A null dueDate is forwarded as is, and its meaning is left to the service.
    /// </summary>
    public static async Task SetDueDateAsync(int taskId, DateTime? dueDate, CancellationToken cancellationToken = default)
        => await ActionInvoker<ITicketTaskService>.InvokeActionAsync(async (service) => await service.SetDueDateAsync(taskId, dueDate, cancellationToken));
}
