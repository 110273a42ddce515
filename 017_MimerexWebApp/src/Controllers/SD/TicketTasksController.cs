/*
 * Handles posted requests that create or rename, reorder, set due dates on, complete or reopen,
 * and delete tasks of a service-desk ticket. Each request answers with a JSON object holding a
 * success flag, and most also hold the task id. Every action first requires that the current
 * person has the ticket solver role or is a solver of the posted ticket. Every action except
 * creating a task also checks, through TaskBelongsToTicketAsync, that the task is stored under
 * that same ticket. A failed check returns success false rather than an error status.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Controllers.SD;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Mappers.SD;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.ViewModels.SD.Ticket;
using Microsoft.AspNetCore.Mvc;

namespace Mimerex.WebApp.Controllers.SD
{
    [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD, InsiderPreview = true)]
    public class TicketTasksController : Infrastructure.Controller
    {
        public TicketTasksController()
            : base(siteId: "TicketTasks", appId: AppIds.SD)
        {
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<ActionResult> EditAsync(CreateOrEditTicketTaskViewModel viewModel, CancellationToken cancellationToken)
        {
            if (PersonRights.HaveTicketSolverRoleOrIsTicketSolver(PersonPrincipal.CurrentPersonId, viewModel.TicketId))
            {
                // A missing id means a new task: the view model is mapped and created, and the id
                // from the API is returned so the client can refer to the task later.
                if (!viewModel.Id.HasValue)
                {
                    TicketTask ticketTask = viewModel.ToTicketTask();
                    int taskId = await API.SD.TicketTask.CreateAsync(ticketTask, cancellationToken);

                    return Json(new { success = true, id = taskId });
                }
                else
                {
                    // The read and the update share one transaction, so the ownership check and
                    // the title write work on the same row; the early return leaves the scope
                    // without committing.
                    using (ScopeInfo scope = ConnectionScope.Get())
                    {
                        scope.BeginTransaction();

                        TicketTask ticketTask = await API.SD.TicketTask.GetByIdAsync(viewModel.Id!.Value, cancellationToken);
                        // Comparing TicketId stops a solver of one ticket from editing another
                        // ticket's task by posting their own ticket id with a foreign task id.
                        if (ticketTask == null || ticketTask.TicketId != viewModel.TicketId)
                        {
                            return Json(new { success = false });
                        }

                        // Only the title is copied from the form, and the stored task keeps all
                        // its other values.
                        ticketTask.Title = viewModel.Title;
                        await API.SD.TicketTask.UpdateAsync(ticketTask, cancellationToken);

                        scope.CommitTransaction();
                    }

                    // This branch runs only when Id has a value, so reading Value here cannot
                    // fail.
                    return Json(new { success = true, id = viewModel.Id!.Value });
                }
            }

            return Json(new { success = false });
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<ActionResult> OrderAsync(int ticketId, int taskId, int displayOrder, CancellationToken cancellationToken)
        {
            // The && evaluates left to right, so the task is only loaded after the rights check
            // has passed.
            if (PersonRights.HaveTicketSolverRoleOrIsTicketSolver(PersonPrincipal.CurrentPersonId, ticketId)
                && await TaskBelongsToTicketAsync(taskId, ticketId, cancellationToken))
            {
                await API.SD.TicketTask.SetDisplayOrder(taskId, displayOrder, cancellationToken);

                return Json(new { success = true, id = taskId });
            }

            return Json(new { success = false });
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<ActionResult> DueDateAsync(int ticketId, int taskId, DateTime? dueDate, CancellationToken cancellationToken)
        {
            if (PersonRights.HaveTicketSolverRoleOrIsTicketSolver(PersonPrincipal.CurrentPersonId, ticketId)
                && await TaskBelongsToTicketAsync(taskId, ticketId, cancellationToken))
            {
                await API.SD.TicketTask.SetDueDateAsync(taskId, dueDate, cancellationToken);

                return Json(new { success = true, id = taskId });
            }

            return Json(new { success = false });
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<ActionResult> CompleteAsync(int ticketId, int taskId, bool complete, CancellationToken cancellationToken)
        {
            if (PersonRights.HaveTicketSolverRoleOrIsTicketSolver(PersonPrincipal.CurrentPersonId, ticketId)
                && await TaskBelongsToTicketAsync(taskId, ticketId, cancellationToken))
            {
                // Both true and false give the same success response, so the client must track
                // which state it asked for.
                if (complete)
                {
                    await API.SD.TicketTask.CompleteAsync(taskId, cancellationToken);
                }
                else
                {
                    await API.SD.TicketTask.ReopenAsync(taskId, cancellationToken);
                }

                return Json(new { success = true, id = taskId });
            }

            return Json(new { success = false });
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<ActionResult> DeleteAsync(int ticketId, int taskId, CancellationToken cancellationToken)
        {
            if (PersonRights.HaveTicketSolverRoleOrIsTicketSolver(PersonPrincipal.CurrentPersonId, ticketId)
                && await TaskBelongsToTicketAsync(taskId, ticketId, cancellationToken))
            {
                await API.SD.TicketTask.RemoveAsync(taskId, cancellationToken);

                // No id is returned because the task no longer exists.
                return Json(new { success = true });
            }

            return Json(new { success = false });
        }

        /// <summary>
        /// Gives false when no task has the id or when its stored ticket differs, for example task
        /// 7 stored under ticket 3 but posted with ticketId 4.
        /// </summary>
        private static async Task<bool> TaskBelongsToTicketAsync(int taskId, int ticketId, CancellationToken cancellationToken)
        {
            TicketTask ticketTask = await API.SD.TicketTask.GetByIdAsync(taskId, cancellationToken);
            return ticketTask != null && ticketTask.TicketId == ticketId;
        }
    }
}
