/*
 * Splits a ticket's tasks and child tickets into incomplete and completed lists, each sorted by
 * DisplayOrder and then Id, and derives counts and flags for the view from them. Each split is
 * computed on its first read and cached in a Lazy field, so later changes to Tasks or ChildTickets
 * are not reflected in the split lists. TotalCount reads the raw lists each time instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.ViewModels.SD.Ticket
{
    public class TicketTasksViewModel
    {
        public int TicketId { get; set; }
        public List<TicketTaskViewModel> Tasks { get; set; } = new List<TicketTaskViewModel>();
        public List<TicketTaskTicketViewModel> ChildTickets { get; set; } = new List<TicketTaskTicketViewModel>();

        /// <summary>
        /// The ??= creates the Lazy only on first access. ThenBy(Id) breaks ties, so DisplayOrders
        /// 1, 1, 0 with Ids 7, 3, 5 come out as 5, 3, 7.
        /// </summary>
        public IReadOnlyList<TicketTaskViewModel> IncompleteTasks =>
            (_incompleteTasks ??= new Lazy<IReadOnlyList<TicketTaskViewModel>>(() =>
                Tasks.Where(t => !t.IsCompleted)
                    .OrderBy(t => t.DisplayOrder)
                    .ThenBy(t => t.Id)
                    .ToList())).Value;

        public IReadOnlyList<TicketTaskViewModel> CompletedTasks =>
            (_completedTasks ??= new Lazy<IReadOnlyList<TicketTaskViewModel>>(() =>
                Tasks.Where(t => t.IsCompleted)
                    .OrderBy(t => t.DisplayOrder)
                    .ThenBy(t => t.Id)
                    .ToList())).Value;

        /// <summary>
        /// Child tickets use the IsCompleted and DisplayOrder they inherit from the task row.
        /// </summary>
        public IReadOnlyList<TicketTaskTicketViewModel> IncompleteChildTickets =>
            (_incompleteChildTickets ??= new Lazy<IReadOnlyList<TicketTaskTicketViewModel>>(() =>
                ChildTickets.Where(t => !t.IsCompleted)
                    .OrderBy(t => t.DisplayOrder)
                    .ThenBy(t => t.Id)
                    .ToList())).Value;

        public IReadOnlyList<TicketTaskTicketViewModel> CompletedChildTickets =>
            (_completedChildTickets ??= new Lazy<IReadOnlyList<TicketTaskTicketViewModel>>(() =>
                ChildTickets.Where(t => t.IsCompleted)
                    .OrderBy(t => t.DisplayOrder)
                    .ThenBy(t => t.Id)
                    .ToList())).Value;

        /// <summary>
        /// Null when no task is incomplete, and child tickets are not considered.
        /// </summary>
        public TicketTaskViewModel? FirstIncompleteTask => IncompleteTasks.FirstOrDefault();
        public int TotalCount => Tasks.Count + ChildTickets.Count;
        /// <summary>
        /// Counts come from the cached split lists, so they can differ from TotalCount if the lists
        /// change after the first read.
        /// </summary>
        public int CompletedCount => CompletedTasks.Count + CompletedChildTickets.Count;
        /// <summary>
        /// True from four items up, counting tasks and child tickets together; for example, 2 tasks
        /// and 2 child tickets give true.
        /// </summary>
        public bool ShowMaximizeButton => TotalCount >= 4;
        public bool HasCompletedTasks => CompletedTasks.Count > 0 || CompletedChildTickets.Count > 0;
        public bool HasIncompleteTasks => IncompleteTasks.Count > 0 || IncompleteChildTickets.Count > 0;

        #region private members

        /// <summary>
        /// Each of these fields stays null until its matching property is first read.
        /// </summary>
        private Lazy<IReadOnlyList<TicketTaskViewModel>>? _incompleteTasks;

        private Lazy<IReadOnlyList<TicketTaskViewModel>>? _completedTasks;

        private Lazy<IReadOnlyList<TicketTaskTicketViewModel>>? _incompleteChildTickets;

        private Lazy<IReadOnlyList<TicketTaskTicketViewModel>>? _completedChildTickets;

        #endregion
    }
}
