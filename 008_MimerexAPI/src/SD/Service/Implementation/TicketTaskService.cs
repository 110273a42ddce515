/*
 * Manages the tasks attached to a ticket: reading, creating, editing, completing, reopening,
 * removing, ordering and dating them, with storage done by the task repository. Due dates are kept
 * in UTC in storage and handed to callers in the time zone of the ticket's section. The read
 * methods convert outward, and UpdateAsync and SetDueDateAsync convert back before saving. Each
 * write runs inside one connection scope and transaction. All writes except SetDisplayOrderAsync
 * have the repository recalculate the ticket's current task before committing. Completing,
 * reopening, removing and setting a due date also recalculate the ticket's next action deadline.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service;
using Mimerex.API.SD.Repository;
using Mimerex.Context.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.SD.Service.Implementation
{
    /// <summary>
    /// Implementation of ITicketTaskService - manages tasks (subtasks) of tickets
    /// </summary>
    class TicketTaskService : Mimerex.API.Common.Service.Implementation.ServiceBase, ITicketTaskService
    {
        /// <summary>
        /// Source of connection scopes; every write method opens one and runs its repository calls
        /// inside a single transaction on it.
        /// </summary>
        private readonly IDbContext dbContext;
        private readonly ITicketTaskRepository ticketTaskRepository;
        /// <summary>
        /// Supplies the acting person's id: it is stamped as creator and solver on create and as
        /// completer on complete, and it is passed to the repository on remove.
        /// </summary>
        private readonly ICurrentPersonService currentPersonService;
        private readonly ITicketRepository ticketRepository;
        /// <summary>
        /// Used only by SetDueDateAsync, to recalculate the ticket's alerts of the task due date
        /// type.
        /// </summary>
        private readonly ITicketAlertRepository ticketAlertRepository;
        /// <summary>
        /// Resolves a ticket's section and that section's time zone id, with a fallback chosen by
        /// the section service, for due date conversion.
        /// </summary>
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

        /// <summary>
        /// Returns null when the repository finds no task; otherwise the DueDate is converted in
        /// place to section-local time, with the time zone looked up from the task's own TicketId.
        /// </summary>
        public async Task<TicketTask> GetByIdAsync(int taskId, CancellationToken cancellationToken = default)
        {
            Log.Trace("{TaskId}", taskId);
            TicketTask task = await ticketTaskRepository.GetByIdAsync(taskId, cancellationToken);
            if (task != null)
            {
                ConvertTaskDueDateToLocal(task);
            }
            return task;
        }

        public async Task<IEnumerable<TicketTask>> GetAllForTicketAsync(int ticketId, CancellationToken cancellationToken = default)
        {
            Log.Trace("{TicketId}", ticketId);
            IEnumerable<TicketTask> tasks = await ticketTaskRepository.GetAllForTicketAsync(ticketId, cancellationToken);
            // Convert UTC dates to local time
            if (tasks.Any())
            {
                // Looked up once for the whole list because every task belongs to the same ticket;
                // an empty result skips the section lookup entirely.
                TimeZoneInfo timeZone = GetTimeZoneForTicket(ticketId);
                // The result is materialized, so the conversion runs once, here, before
                // returning.
                tasks = tasks.Select(t =>
                {
                    ConvertTaskDueDateToLocal(t, timeZone);
                    return t;
                }).ToList();
            }
            return tasks;
        }

        /// <summary>
        /// Synchronous twin of GetAllForTicketAsync; it converts each task's due date in place and
        /// returns the same sequence object the repository returned.
        /// </summary>
        public IEnumerable<TicketTask> GetAllForTicket(int ticketId)
        {
            Log.Trace("{TicketId}", ticketId);
            IEnumerable<TicketTask> tasks = ticketTaskRepository.GetAllForTicket(ticketId);
            // Convert UTC dates to local time
            if (tasks.Any())
            {
                TimeZoneInfo timeZone = GetTimeZoneForTicket(ticketId);
                foreach (TicketTask task in tasks)
                {
                    ConvertTaskDueDateToLocal(task, timeZone);
                }
            }
            return tasks;
        }

        /// <summary>
        /// Throws ArgumentNullException for a null task and ArgumentException for a null, empty or
        /// whitespace-only title, both before any database work.
        /// </summary>
        public async Task<int> CreateAsync(TicketTask ticketTask, CancellationToken cancellationToken = default)
        {
            Log.Trace("{TicketId}", ticketTask?.TicketId);

            if (ticketTask == null)
            {
                throw new ArgumentNullException(nameof(ticketTask));
            }

            if (string.IsNullOrWhiteSpace(ticketTask.Title))
            {
                throw new ArgumentException("Title is required", nameof(ticketTask));
            }

            using (IConnectionScope scope = dbContext.GetScope())
            {
                scope.BeginTransaction();

                // Set created by from current user
                ticketTask.CreatedByPersonId = currentPersonService.Get().iPersonId;
                // Assign the task to its creator
                ticketTask.SolverPersonId = ticketTask.CreatedByPersonId;
                // The creator and solver set above overwrite whatever the caller passed, and the
                // creation stamp is in UTC.
                ticketTask.CreatedDate = DateTime.UtcNow;
                
                // Computed inside the transaction so it sees the ticket's current tasks; if the
                // last active task has order 3 the new task gets 4, and a ticket with no active
                // task gives 1.
                ticketTask.DisplayOrder = await GetNextDisplayOrderAsync(ticketTask.TicketId, cancellationToken);

                await ticketTaskRepository.CreateAsync(ticketTask);
                // Runs after the insert so the recalculation takes the new task into account.
                await ticketTaskRepository.RecalcCurrentTaskAsync(ticketTask.TicketId, cancellationToken);
                scope.CommitTransaction();
                // The id is read from the passed object after the repository create, so callers
                // get whatever value the repository left in ticketTask.id.
                return ticketTask.id;
            }
        }

        /// <summary>
        /// DueDate on the passed task is section-local, as the read methods return it, and is stored
        /// in UTC; set due dates through SetDueDateAsync.
        /// </summary>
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

            using (IConnectionScope scope = dbContext.GetScope())
            {
                scope.BeginTransaction();

                // Checked inside the transaction; a missing id throws InvalidOperationException
                // and the scope is disposed without a commit.
                if (!await ticketTaskRepository.ExistsAsync(ticketTask.id, cancellationToken))
                {
                    throw new InvalidOperationException($"TicketTask with id {ticketTask.id} does not exist");
                }

                // The caller's local value is kept so it can be put back after saving.
                DateTime? dueDate = ticketTask.DueDate;
                if (dueDate.HasValue)
                {
                    // Setting the kind to Unspecified lets ConvertTimeToUtc read the value as
                    // wall-clock time in the section's zone instead of throwing for a Local or Utc
                    // kind; 14:00 in a zone at UTC+2 is saved as 12:00. A local time inside a
                    // daylight-saving gap makes ConvertTimeToUtc throw, so nothing is committed.
                    ticketTask.DueDate = TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(dueDate.Value, DateTimeKind.Unspecified), GetTimeZoneForTicket(ticketTask.TicketId));
                }
                await ticketTaskRepository.UpdateAsync(ticketTask);
                // Restores the local value on the caller's object, which would otherwise still
                // hold the UTC value after the call returns.
                ticketTask.DueDate = dueDate;
                await ticketTaskRepository.RecalcCurrentTaskAsync(ticketTask.TicketId, cancellationToken);

                scope.CommitTransaction();
            }
        }

        public async Task RemoveAsync(int taskId, CancellationToken cancellationToken = default)
        {
            Log.Trace("{TaskId}", taskId);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                scope.BeginTransaction();

                // The task is loaded first because only its id is given, and its TicketId is
                // needed for the recalculations after removal.
                TicketTask task = await ticketTaskRepository.GetByIdAsync(taskId, cancellationToken);
                if (task == null)
                {
                    throw new InvalidOperationException($"TicketTask with id {taskId} does not exist");
                }

                // The current person's id goes to the repository together with the task id.
                await ticketTaskRepository.RemoveAsync(taskId, currentPersonService.Get().iPersonId, cancellationToken);
                await ticketTaskRepository.RecalcCurrentTaskAsync(task.TicketId, cancellationToken);
                ticketRepository.RecalcNextActionDeadline(task.TicketId);

                scope.CommitTransaction();
            }
        }

        /// <summary>
        /// Writes the given order as is, with no renumbering of the other tasks and no current-task
        /// recalculation.
        /// </summary>
        public async Task SetDisplayOrderAsync(int taskId, int displayOrder, CancellationToken cancellationToken = default)
        {
            Log.Trace("{TaskId} {DisplayOrder}", taskId, displayOrder);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                scope.BeginTransaction();

                if (!await ticketTaskRepository.ExistsAsync(taskId, cancellationToken))
                {
                    throw new InvalidOperationException($"TicketTask with id {taskId} does not exist");
                }

                await ticketTaskRepository.SetDisplayOrderAsync(taskId, displayOrder, cancellationToken);

                scope.CommitTransaction();
            }
        }

        public async Task CompleteAsync(int taskId, CancellationToken cancellationToken = default)
        {
            Log.Trace("{TaskId}", taskId);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                scope.BeginTransaction();

                TicketTask task = await ticketTaskRepository.GetByIdAsync(taskId, cancellationToken);
                if (task == null)
                {
                    throw new InvalidOperationException($"TicketTask with id {taskId} does not exist");
                }

                // The task comes straight from the repository, so its DueDate is still in UTC and
                // is saved back unchanged.
                task.CompletedDate = DateTime.UtcNow;
                task.CompletedByPersonId = currentPersonService.Get().iPersonId;

                await ticketTaskRepository.UpdateAsync(task);
                await ticketTaskRepository.RecalcCurrentTaskAsync(task.TicketId, cancellationToken);
                ticketRepository.RecalcNextActionDeadline(task.TicketId);

                scope.CommitTransaction();
            }
        }

        public async Task ReopenAsync(int taskId, CancellationToken cancellationToken = default)
        {
            Log.Trace("{TaskId}", taskId);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                scope.BeginTransaction();

                TicketTask task = await ticketTaskRepository.GetByIdAsync(taskId, cancellationToken);
                if (task == null)
                {
                    throw new InvalidOperationException($"TicketTask with id {taskId} does not exist");
                }

                task.CompletedDate = null;
                task.CompletedByPersonId = null;
                // A task without a display order gets the next value after the last active task,
                // which places it at the end; an existing order is kept.
                task.DisplayOrder ??= await GetNextDisplayOrderAsync(task.TicketId, cancellationToken);

                await ticketTaskRepository.UpdateAsync(task);
                await ticketTaskRepository.RecalcCurrentTaskAsync(task.TicketId, cancellationToken);
                ticketRepository.RecalcNextActionDeadline(task.TicketId);

                scope.CommitTransaction();
            }
        }

        public async Task<int> GetTicketCountWithTasksInLast12MonthsAsync(CancellationToken cancellationToken = default)
        {
            Log.Trace("");
            // Plain pass-through to the repository's count query.
            return await ticketTaskRepository.GetTicketCountWithTasksInLast12MonthsAsync(cancellationToken);
        }

        private async Task<int> GetNextDisplayOrderAsync(int ticketId, CancellationToken cancellationToken)
        {
            // A null from the repository, meaning no active task, counts as 0, so the result is 1.
            int lastActive = await ticketTaskRepository.GetLastActiveDisplayOrderAsync(ticketId, cancellationToken) ?? 0;
            return lastActive + 1;
        }

        /// <summary>
        /// The given due date is read as wall-clock time in the section's zone of the ticket and
        /// stored in UTC; null clears the due date.
        /// </summary>
        public async Task SetDueDateAsync(int taskId, DateTime? dueDate, CancellationToken cancellationToken = default)
        {
            Log.Trace("{TaskId}, {DueDate}", taskId, dueDate);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                scope.BeginTransaction();

                TicketTask task = await ticketTaskRepository.GetByIdAsync(taskId, cancellationToken);
                if (task == null)
                {
                    throw new InvalidOperationException($"TicketTask with id {taskId} does not exist");
                }

                // Convert local time to UTC before storing
                if (dueDate.HasValue)
                {
                    tHdSection section = sectionService.GetByTicketId(task.TicketId);
                    string timeZoneId = sectionService.GetTimeZoneWithFallback(section);
                    // Same lookup steps as GetTimeZoneForTicket.
                    TimeZoneInfo timeZone = TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
                    DateTime localTime = DateTime.SpecifyKind(dueDate.Value, DateTimeKind.Unspecified);
                    task.DueDate = TimeZoneInfo.ConvertTimeToUtc(localTime, timeZone);
                }
                else
                {
                    task.DueDate = null;
                }

                await ticketTaskRepository.UpdateAsync(task);
                // The task is saved first, and only then are the current task, the due date alerts
                // and the next action deadline recalculated from the saved value, all before the
                // commit.
                await ticketTaskRepository.RecalcCurrentTaskAsync(task.TicketId, cancellationToken);
                // Recalculate ticket alerts that are based on task due dates
                ticketAlertRepository.RecalcForTicketByTypes(
                    task.TicketId,
                    new[] { (int)tHdTicketAlertType.AlertType.TASK_DUE_DATE });
                ticketRepository.RecalcNextActionDeadline(task.TicketId);

                scope.CommitTransaction();
            }
        }

        /// <summary>
        /// Gets the timezone for a ticket's section
        /// </summary>
        /// <param name="ticketId">Ticket ID</param>
        /// <returns>TimeZoneInfo object</returns>
        private TimeZoneInfo GetTimeZoneForTicket(int ticketId)
        {
            tHdSection section = sectionService.GetByTicketId(ticketId);
            string timeZoneId = sectionService.GetTimeZoneWithFallback(section);
            // FindSystemTimeZoneById throws when the id is not known on the host, so an unknown
            // section zone makes every caller fail.
            return TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
        }

        /// <summary>
        /// Converts task.DueDate from UTC (database) to local time (section timezone)
        /// </summary>
        private void ConvertTaskDueDateToLocal(TicketTask task)
        {
            // Returns before any section lookup when there is no due date, so tasks without due
            // dates cost no time zone query.
            if (task == null || !task.DueDate.HasValue)
            {
                return;
            }

            TimeZoneInfo timeZone = GetTimeZoneForTicket(task.TicketId);
            ConvertTaskDueDateToLocal(task, timeZone);
        }

        /// <summary>
        /// Converts task.DueDate from UTC (database) to local time (given timezone)
        /// </summary>
        private static void ConvertTaskDueDateToLocal(TicketTask task, TimeZoneInfo timeZone)
        {
            // Converts in place, so each object must pass through only once; a second pass would
            // shift the time again.
            if (task == null || !task.DueDate.HasValue)
            {
                return;
            }

            // Treat stored value as UTC, then convert to local time in section timezone
            DateTime dueDateUtc = DateTime.SpecifyKind(task.DueDate.Value, DateTimeKind.Utc);
            // A stored 12:00 in a zone at UTC+2 becomes 14:00. Marking the value as Utc first
            // keeps ConvertTimeFromUtc from rejecting a Local kind.
            task.DueDate = TimeZoneInfo.ConvertTimeFromUtc(dueDateUtc, timeZone);
        }

        public async Task<int> GetTicketCountWithTaskDueDateWithinLast12MonthsAsync(CancellationToken cancellationToken = default)
        {
            Log.Trace("");
            // Plain pass-through to the repository's count query.
            return await ticketTaskRepository.GetTicketCountWithTaskDueDateWithinLast12MonthsAsync(cancellationToken);
        }

        public DateTime? GetCurrentDueDate(int ticketId)
        {
            Log.Trace("{TicketId}", ticketId);
            // Returned as the repository gives it, with no conversion to section time, unlike the
            // task read methods.
            return ticketTaskRepository.GetCurrentDueDate(ticketId);
        }
    }
}
