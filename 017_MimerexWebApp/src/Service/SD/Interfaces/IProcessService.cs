using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Processes;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.SD.Interfaces;

/// <summary>
/// Processes (ticket types) and their states. Two models named TicketType from different namespaces
/// appear here, so each signature uses the fully qualified name.
/// </summary>
public interface IProcessService
{
    /// <summary>
    /// Get process data
    /// </summary>
    /// <param name="processId">Process id</param>
    /// <returns>Process model</returns>
    Task<EditProcessModel> GetAsync(int processId, CancellationToken cancellationToken);

    /// <summary>
    /// Get process by id
    /// </summary>
    /// <param name="processId">Process id</param>
    /// <returns>tTicket_Type entity</returns>
    Mimerex.API.Common.Model.Database.TicketType GetById(int processId);

    /// <summary>
    /// Create process
    /// </summary>
    /// <param name="process">Process model</param>
    /// <returns>Process current sequence numbers</returns>
    int Create(Mimerex.WebApp.Models.Database.TicketType process);

    /// <summary>
    /// Edit process
    /// </summary>
    /// <param name="process">Process model</param>
    void Edit(Mimerex.WebApp.Models.Database.TicketType process);

    /// <summary>
    /// Get process by section id
    /// </summary>
    /// <param name="sectionId">Section id</param>
    /// <returns>tTicket_Type entity</returns>
    Mimerex.WebApp.Models.Database.TicketType GetBySectionId(int sectionId);

    /// <summary>
    /// Get states by search query
    /// </summary>
    /// <param name="searchQuery">Search query</param>
    /// <returns>List of states</returns>
    IEnumerable<Mimerex.API.Common.Model.Database.TicketState> FindStates(string searchQuery, int processId);

    /// <summary>
    /// Find expired state
    /// </summary>
    /// <returns>First state with bTT_State_Expired = true</returns>
    IEnumerable<Mimerex.API.Common.Model.Database.TicketState> FindExpiredState();

    /// <summary>
    /// Get processes
    /// </summary>
    /// <param name="searchQuery">Search query</param>
    /// <returns>List of processes</returns>
    IEnumerable<Mimerex.API.Common.Model.Database.TicketType> FindProcesses(string searchQuery);

    /// <summary>
    /// Get process type
    /// </summary>
    /// <param name="processId">Unique identifier of process</param>
    /// <returns></returns>
    Task<string> GetProcessTypeAsync(int processId, CancellationToken cancellationToken);

    /// <summary>
    /// Check if there are tickets in approval state
    /// </summary>
    /// <param name="stateId">The unique identifier of the old state</param>
    /// <returns>true if there are tickets in approval state, otherwise false</returns>
    Task<bool> HasTicketsInApprovalStateAsync(int stateId);

    /// <summary>
    /// Check if there are ongoing approvals on the old state
    /// </summary>
    /// <param name="stateId">The unique identifier of the old state</param>
    /// <returns>true if there are ongoing approvals, otherwise false</returns>
    Task<bool> HasOngoingApprovalAsync(int stateId);

    /// <summary>
    /// Checks the given state and ticket template pair for a recursive rule risk.
    /// </summary>
    Task<bool> CheckRecursiveRuleRiskAsync(int ticketStateId, int ticketTemplateId);

    /// <summary>
    /// Creates a copy of the given process and returns an int identifying the result.
    /// </summary>
    Task<int> DuplicateProcessAsync(EditProcessModel process, CancellationToken cancellationToken);
}
