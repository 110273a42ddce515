using System.Data;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.SD.Repository.Interfaces
{
    /// <summary>
    ///  Interface for understanding period repetition of service automation templates.
    /// </summary>
    public interface ITicketPlanningRepository
    {
        /// <summary>Gets scheduled template tickets and remove and recalculate deadline from today.</summary>
        /// <param name="templateId">Remove and recalculate deadline only for template</param>
        /// <param name="cancellationToken">Cancellation token</param>
        Task PlanNextDateAsync(int templateId = 0, CancellationToken cancellationToken = default);

        /// <summary>Gets scheduled template tickets and remove and recalculate deadline from today.</summary>
        /// <param name="templateId">Remove and recalculate deadline only for template</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Custom parameters for repetitive tickets template</returns>
        Task<DataTable> GetDataAsync(int templateId = 0, CancellationToken cancellationToken = default);

        /// <summary>Gets custom parameters for repetitive tickets template.</summary>
        /// <param name="templateId">Repetitive tickets template Id</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Custom parameters for repetitive tickets template</returns>
        Task<DataTable> GetColumnsDataAsync(int templateId, CancellationToken cancellationToken);

        /// <summary>Indicates whether a solver can be assigned to a service for a requester</summary>
        /// <param name="sectionId">Service ID</param>
        /// <param name="solverId">Solver ID</param>
        /// <param name="requesterId">Requester ID</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Whether a solver can be assigned to a service for a requester</returns>
        Task<bool> CanAssignSolverAsync(int sectionId, int solverId, int requesterId, CancellationToken cancellationToken);

        /// <summary>
        /// Indicates whether a solver group can be assigned to a service for a requester
        /// </summary>
        /// <param name="sectionId">Service ID</param>
        /// <param name="requesterId">Requester ID</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Whether a solver group can be assigned to a service for a requester</returns>
        Task<bool> CanAssignSolverGroupAsync(int sectionId, int requesterId, CancellationToken cancellationToken);

        /// <summary>Gets list of attachments for template ticket.</summary>
        /// <param name="templateId">Repetitive tickets template Id</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>List of attachments for template ticket.</returns>
        Task<DataTable> GetAttachmentsDataAsync(int templateId, CancellationToken cancellationToken);

        /// <summary>Links ticket with ticket nodes of linked object connected to ticket template.</summary>
        /// <param name="templateId">Repetitive tickets template Id</param>
        /// <param name="ticketId">Ticket Id</param>
        /// <param name="cancellationToken">Cancellation token</param>
        Task LinkTicketNodesAsync(int templateId, int ticketId, CancellationToken cancellationToken);

        /// <summary>Sets template scheduled date variable.</summary>
        /// <param name="templateId">Repetitive tickets template Id</param>
        /// <param name="ticketId">Generated Ticket Id</param>
        /// <param name="cancellationToken">Cancellation token</param>
        Task SetTemplateDateAsync(int templateId, int ticketId, CancellationToken cancellationToken);
    }
}
