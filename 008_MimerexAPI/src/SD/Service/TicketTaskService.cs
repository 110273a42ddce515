/*
 * Serves the tasks of a ticket, moving each task's due date between UTC, as stored, and the time
 * zone of the ticket's section, as callers see it. The read methods convert to section-local after
 * loading, and UpdateAsync and SetDueDateAsync convert back to UTC before writing. Each write
 * method opens a database scope and begins a transaction. It then checks or loads the task, writes
 * through the repository and commits last. Most writes also recalculate the ticket's current task
 * in between, and some also recalculate its Deadline alerts and next action deadline, so these
 * commit together with the change.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.Context.DB;
using System.Data;

namespace Mimerex.API.SD.Service
{
    using TicketTask = Mimerex.API.Common.Model.Database.TicketTask;

    internal class TicketTaskService : ServiceBase, ITicketTaskService
    {
        /// <summary>
        /// Used only to open a scope in each write method; the using declaration disposes the scope
        /// when the method leaves, whether it committed or threw.
        /// </summary>
        private readonly IDbContext dbContext;
        private readonly ITicketTaskRepository ticketTaskRepository;
        private readonly ICurrentPersonService currentPersonService;
        private readonly ITicketRepository ticketRepository;
        private readonly ITicketAlertRepository ticketAlertRepository;
        private readonly ISectionService sectionService;

        public TicketTaskService(
            IDbContext dbContext,
            ITicketTaskRepository ticketTaskRepository,
            ICurrentPersonService currentPersonService,
            ITicketRepository ticketRepository,
            ITicketAlertRepository ticketAlertRepository,
            ISectionService sectionService)
        {
            this.dbContext = dbContext;
            this.ticketTaskRepository = ticketTaskRepository;
            this.currentPersonService = currentPersonService;
            this.ticketRepository = ticketRepository;
            this.ticketAlertRepository = ticketAlertRepository;
            this.sectionService = sectionService;
        }

        public async Task<TicketTask> GetByIdAsync(int taskId, CancellationToken cancellationToken = default)
        {
            Log.Trace("{TaskId}", taskId);
            var task = await ticketTaskRepository.GetByIdAsync(taskId, cancellationToken);
            // The repository can return null for an unknown id, and null is passed back as is;
            // only a found task has its due date moved to section-local time.
            if (task != null)
            {
                ConvertTaskDueDateToLocal(task);
            }

            return task;
        }

        public async Task<IEnumerable<TicketTask>> GetAllForTicketAsync(int ticketId, CancellationToken cancellationToken = default)
        {
            Log.Trace("{TicketId}", ticketId);
            var tasks = await ticketTaskRepository.GetAllForTicketAsync(ticketId, cancellationToken);
            if (tasks.Any())
            {
                // One time zone lookup serves all tasks, since they share one ticket and so one
                // section; an empty result skips the section lookup and is returned unchanged.
                var timeZone = GetTimeZoneForTicket(ticketId);
                // The result is materialized, so the conversion runs once, here, before returning.
                tasks = tasks.Select(t => { ConvertTaskDueDateToLocal(t, timeZone); return t; }).ToList();
            }
            return tasks;
        }

        public IEnumerable<TicketTask> GetAllForTicket(int ticketId)
        {
            Log.Trace("{TicketId}", ticketId);
            var tasks = ticketTaskRepository.GetAllForTicket(ticketId);
            if (tasks.Any())
            {
                var timeZone = GetTimeZoneForTicket(ticketId);
                // Each task is changed in place with the single time zone found above.
                foreach (var task in tasks)
                {
                    ConvertTaskDueDateToLocal(task, timeZone);
                }
            }
            return tasks;
        }

        public async Task<int> CreateAsync(TicketTask ticketTask, CancellationToken cancellationToken = default)
        {
            Log.Trace("{TicketId}", ticketTask?.TicketId);

            if (ticketTask == null)
            {
                throw new ArgumentNullException(nameof(ticketTask));
            }

            // Validation runs before any scope is opened, so a null task or a blank or
            // whitespace-only Title throws without starting a transaction.
            if (string.IsNullOrWhiteSpace(ticketTask.Title))
            {
                throw new ArgumentException("Title is required", nameof(ticketTask));
            }

            using var scope = dbContext.GetScope();

            scope.BeginTransaction();

            // Creator and solver both become the current person, overriding whatever the caller
            // set, and CreatedDate is taken in UTC.
            ticketTask.CreatedByPersonId = currentPersonService.Get().iPersonId;
            ticketTask.SolverPersonId = ticketTask.CreatedByPersonId;
            ticketTask.CreatedDate = DateTime.UtcNow;
            // A new task goes after the last active one: if the highest active DisplayOrder on the
            // ticket is 4, the new task gets 5.
            ticketTask.DisplayOrder = await GetNextDisplayOrderAsync(ticketTask.TicketId, cancellationToken);

            await ticketTaskRepository.CreateAsync(ticketTask);
            await ticketTaskRepository.RecalcCurrentTaskAsync(ticketTask.TicketId, cancellationToken);

            scope.CommitTransaction();

            return ticketTask.id;
        }

        public async Task UpdateAsync(TicketTask ticketTask, CancellationToken cancellationToken = default)
        {
            Log.Trace("{TaskId}", ticketTask?.id);

            if (ticketTask == null)
            {
                throw new ArgumentNullException(nameof(ticketTask));
            }

            if (string.IsNullOrWhiteSpace(ticketTask.Title))
            {
                throw new ArgumentException("Title is required", nameof(ticketTask));
            }

            using var scope = dbContext.GetScope();

            scope.BeginTransaction();

            // The check runs inside the transaction, so a missing id throws
            // InvalidOperationException before anything is written and CommitTransaction is never
            // reached.
            var exists = await ticketTaskRepository.ExistsAsync(ticketTask.id, cancellationToken);
            if (!exists)
            {
                throw new InvalidOperationException($"TicketTask with id {ticketTask.id} does not exist");
            }

            // The due date comes in section-local, as the read methods return it, and is stored in
            // UTC; the caller's task keeps its local value. Callers must use SetDueDateAsync to
            // change the due date.
            var dueDate = ticketTask.DueDate;
            if (dueDate.HasValue)
            {
                // The Kind is forced to Unspecified because ConvertTimeToUtc with a source zone
                // rejects a Local or Utc kind that does not match that zone. For example, 10:00 in
                // a section two hours ahead of UTC is stored as 08:00. A local time inside a
                // daylight-saving gap makes the call throw ArgumentException.
                ticketTask.DueDate = TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(dueDate.Value, DateTimeKind.Unspecified), GetTimeZoneForTicket(ticketTask.TicketId));
            }
            await ticketTaskRepository.UpdateAsync(ticketTask);
            ticketTask.DueDate = dueDate;
            await ticketTaskRepository.RecalcCurrentTaskAsync(ticketTask.TicketId, cancellationToken);

            scope.CommitTransaction();
        }

        public async Task RemoveAsync(int taskId, CancellationToken cancellationToken = default)
        {
            Log.Trace("{TaskId}", taskId);
            using var scope = dbContext.GetScope();

            scope.BeginTransaction();

            // The task is loaded to learn its TicketId, which the recalculations below still need
            // once the task is removed.
            var task = await ticketTaskRepository.GetByIdAsync(taskId, cancellationToken);
            if (task == null)
            {
                throw new InvalidOperationException($"TicketTask with id {taskId} does not exist");
            }

            await ticketTaskRepository.RemoveAsync(taskId, currentPersonService.Get().iPersonId, cancellationToken);
            // These recalculations run after the removal and in the same transaction, so they see
            // the ticket without the task and commit with it. The alert recalculation is limited
            // to the Deadline type.
            await ticketTaskRepository.RecalcCurrentTaskAsync(task.TicketId, cancellationToken);
            ticketAlertRepository.RecalcForTicketByTypes(task.TicketId, [(int)TicketAlert.AlertType.Deadline]);
            ticketRepository.RecalcNextActionDeadline(task.TicketId);

            scope.CommitTransaction();
        }

        public async Task SetDisplayOrderAsync(int taskId, int displayOrder, CancellationToken cancellationToken = default)
        {
            Log.Trace("{TaskId} {DisplayOrder}", taskId, displayOrder);
            using var scope = dbContext.GetScope();

            scope.BeginTransaction();

            // Only existence is checked; displayOrder is stored as given, with no range or
            // duplicate check here.
            var exists = await ticketTaskRepository.ExistsAsync(taskId, cancellationToken);
            if (!exists)
            {
                throw new InvalidOperationException($"TicketTask with id {taskId} does not exist");
            }

            await ticketTaskRepository.SetDisplayOrderAsync(taskId, displayOrder, cancellationToken);

            scope.CommitTransaction();
        }

        public async Task CompleteAsync(int taskId, CancellationToken cancellationToken = default)
        {
            Log.Trace("{TaskId}", taskId);
            using var scope = dbContext.GetScope();

            scope.BeginTransaction();

            // The task comes straight from the repository, so its DueDate is the stored UTC value
            // and UpdateAsync writes it back unconverted.
            var task = await ticketTaskRepository.GetByIdAsync(taskId, cancellationToken);
            if (task == null)
            {
                throw new InvalidOperationException($"TicketTask with id {taskId} does not exist");
            }

            task.CompletedDate = DateTime.UtcNow;
            task.CompletedByPersonId = currentPersonService.Get().iPersonId;
            await ticketTaskRepository.UpdateAsync(task);
            await ticketTaskRepository.RecalcCurrentTaskAsync(task.TicketId, cancellationToken);
            ticketRepository.RecalcNextActionDeadline(task.TicketId);

            scope.CommitTransaction();
        }

        public async Task ReopenAsync(int taskId, CancellationToken cancellationToken = default)
        {
            Log.Trace("{TaskId}", taskId);
            using var scope = dbContext.GetScope();

            scope.BeginTransaction();

            var task = await ticketTaskRepository.GetByIdAsync(taskId, cancellationToken);
            if (task == null)
            {
                throw new InvalidOperationException($"TicketTask with id {taskId} does not exist");
            }

            task.CompletedDate = null;
            task.CompletedByPersonId = null;
            // A task that still has a DisplayOrder keeps it; one without gets the next slot. For
            // example, with a last active order of 7 it gets 8.
            var displayOrder = task.DisplayOrder ?? await GetNextDisplayOrderAsync(task.TicketId, cancellationToken);
            task.DisplayOrder = displayOrder;

            await ticketTaskRepository.UpdateAsync(task);
            await ticketTaskRepository.RecalcCurrentTaskAsync(task.TicketId, cancellationToken);
            ticketRepository.RecalcNextActionDeadline(task.TicketId);

            scope.CommitTransaction();
        }

        public async Task<int> GetTicketCountWithTasksInLast12MonthsAsync(CancellationToken cancellationToken = default)
        {
            Log.Trace();
            return await ticketTaskRepository.GetTicketCountWithTasksInLast12MonthsAsync(cancellationToken);
        }

        private async Task<int> GetNextDisplayOrderAsync(
            int ticketId, CancellationToken cancellationToken)
        {
            // The repository gives the highest DisplayOrder among the ticket's active tasks, or
            // null when there is none. Null counts as 0, so the first task gets 1.
            var lastDisplayOrder = await ticketTaskRepository.GetLastActiveDisplayOrderAsync(ticketId, cancellationToken);
            return (lastDisplayOrder ?? 0) + 1;
        }

        public async Task SetDueDateAsync(int taskId, DateTime? dueDate, CancellationToken cancellationToken = default)
        {
            Log.Trace("{TaskId}, {DueDate}", taskId, dueDate);

            using var scope = dbContext.GetScope();
            scope.BeginTransaction();

            var task = await ticketTaskRepository.GetByIdAsync(taskId, cancellationToken);
            if (task == null)
            {
                throw new InvalidOperationException($"TicketTask with id {taskId} does not exist");
            }

            // The given value is treated as section-local and stored in UTC; for example, 18:00 in
            // a zone one hour ahead becomes 17:00. A null argument clears the due date.
            if (dueDate.HasValue)
            {
                var section = sectionService.GetByTicketId(task.TicketId);
                var timeZone = TimeZoneInfo.FindSystemTimeZoneById(sectionService.GetTimeZoneWithFallback(section));
                var kind = DateTime.SpecifyKind(dueDate.Value, DateTimeKind.Unspecified);
                task.DueDate = TimeZoneInfo.ConvertTimeToUtc(kind, timeZone);
            }
            else
            {
                task.DueDate = null;
            }

            await ticketTaskRepository.UpdateAsync(task);
            await ticketTaskRepository.RecalcCurrentTaskAsync(task.TicketId, cancellationToken);
            ticketAlertRepository.RecalcForTicketByTypes(task.TicketId, [(int)TicketAlert.AlertType.Deadline]);
            ticketRepository.RecalcNextActionDeadline(task.TicketId);

            scope.CommitTransaction();
        }

        /// <summary>
        /// Each call queries the ticket's section again, and GetTimeZoneWithFallback supplies the
        /// zone id. FindSystemTimeZoneById throws TimeZoneNotFoundException for an id the system
        /// does not know.
        /// </summary>
        private TimeZoneInfo GetTimeZoneForTicket(int ticketId)
        {
            var section = sectionService.GetByTicketId(ticketId);
            return TimeZoneInfo.FindSystemTimeZoneById(sectionService.GetTimeZoneWithFallback(section));
        }

        private void ConvertTaskDueDateToLocal(TicketTask task)
        {
            if (task == null || !task.DueDate.HasValue)
            {
                return;
            }

            var timeZone = GetTimeZoneForTicket(task.TicketId);
            ConvertTaskDueDateToLocal(task, timeZone);
        }

        private static void ConvertTaskDueDateToLocal(TicketTask task, TimeZoneInfo timeZone)
        {
            if (task == null || !task.DueDate.HasValue)
            {
                return;
            }

            // The value is marked Utc because ConvertTimeFromUtc throws for a Local-kind input.
            // For example, 08:00 in a zone two hours ahead becomes 10:00 on the task, which is
            // changed in place.
            var utc = DateTime.SpecifyKind(task.DueDate.Value, DateTimeKind.Utc);
            task.DueDate = TimeZoneInfo.ConvertTimeFromUtc(utc, timeZone);
        }

        public async Task<int> GetTicketCountWithTaskDueDateWithinLast12MonthsAsync(CancellationToken cancellationToken = default)
        {
            Log.Trace();
            return await ticketTaskRepository.GetTicketCountWithTaskDueDateWithinLast12MonthsAsync(cancellationToken);
        }

        public DateTime? GetCurrentDueDate(int ticketId)
        {
            Log.Trace("{TicketId}", ticketId);
            // The value is returned without the section-local conversion that the task read
            // methods apply.
            return ticketTaskRepository.GetCurrentDueDate(ticketId);
        }
    }
}
