/*
 * Declares the asynchronous operations for ticket planning: it reads template, column and
 * attachment rows as DataTable results, answers yes/no checks on solver and solver group
 * assignment, and writes template dates and node links for a ticket.
 */
using System.Data;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Repository
{
    public interface ITicketPlanningRepository
    {
        /// <summary>
        /// Both parameters are optional, so callers may omit templateId, which then arrives as 0.
        /// </summary>
        Task PlanNextDateAsync(int templateId = 0, CancellationToken cancellationToken = default);

        /// <summary>
        /// Unlike its neighbours, this takes no template or ticket id, and its token has no
        /// default.
        /// </summary>
        Task<DataTable> GetDataAsync(CancellationToken cancellationToken);

        Task<DataTable> GetColumnsDataAsync(int templateId, CancellationToken cancellationToken);

        Task<bool> CanAssignSolverAsync(int sectionId, int solverId, int requesterId, CancellationToken cancellationToken);

        Task<bool> CanAssignSolverGroupAsync(int sectionId, int requesterId, CancellationToken cancellationToken);

        Task<DataTable> GetAttachmentsDataAsync(int templateId, CancellationToken cancellationToken);

        Task LinkTicketNodesAsync(int templateId, int ticketId, CancellationToken cancellationToken);

        Task SetTemplateDateAsync(int templateId, int ticketId, CancellationToken cancellationToken);
    }
}
