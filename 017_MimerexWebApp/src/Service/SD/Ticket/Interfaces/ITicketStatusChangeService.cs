using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.SD.Ticket;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.SD.Ticket.Interfaces;

/// <summary>
/// Moves tickets between states. Posted data is held in a cache between requests; clear it per
/// ticket with ClearCacheData once it is no longer needed.
/// </summary>
public interface ITicketStatusChangeService
{
    /// <summary>
    /// Builds change ticket state model
    /// </summary>
    /// <param name="ticketId">The unique identifier of the ticket</param>
    /// <param name="stateId">The unique identifier of the new state</param>
    /// <returns></returns>
    Task<ChangeTicketStateModel> BuildChangeTicketStateModelAsync(int ticketId, int stateId, CancellationToken cancellationToken);

    /// <summary>
    /// Builds resolve model
    /// </summary>
    /// <param name="ticketId">The unique identifier of the ticket</param>
    /// <returns>TicketResolveModel</returns>
    Task<TicketResolveModel> BuildResolveModelAsync(int ticketId, CancellationToken cancellationToken);

    /// <summary>
    /// Reloads model after post
    /// </summary>
    /// <param name="model">ChangeTicketStateModel</param>
    Task ReloadPostedModelAsync(ChangeTicketStateModel model, CancellationToken cancellationToken);

    /// <summary>
    /// Gets data from cache
    /// </summary>
    /// <param name="model">ChangeTicketStateModel</param>
    void GetDataFromCache(ChangeTicketStateModel model);

    /// <summary>
    /// Remove data form cache
    /// </summary>
    /// <param name="ticketId">The unique identifier of the ticket</param>
    void ClearCacheData(int ticketId);

    /// <summary>
    /// Gets form data of the ticket state
    /// </summary>
    /// <param name="stateId">The unique identifier of the state</param>
    /// <param name="ticketId">The unique identifier of the ticket</param>
    /// <param name="localeId">Current language</param>
    Task<TicketStateFormData> GetFormDataAsync(int stateId, int ticketId, int localeId, CancellationToken cancellationToken, bool? showCommentForApprover = null, bool? showCommentForRequester = null);

    /// <summary>
    /// Validates and save ticket state
    /// </summary>
    /// <param name="model">ChangeTicketStateModel</param>
    /// <param name="formDefinition">Predefined form definition</param>
    void ChangeTicketState(ChangeTicketStateModel model, TicketStateFormData formDefinition = null);

    /// <summary>
    /// Toggles resolve form for dynamic "resolved" state
    /// </summary>
    /// <param name="model">TicketResolveModel</param>
    /// <param name="formDefinition">Predefined form definition</param>
    void ResolveTicket(TicketResolveModel model, TicketStateFormData formDefinition = null);

    /// <summary>
    /// Is Ticket state "dont show warning"
    /// </summary>
    /// <returns>Is Ticket state "dont show warning"</returns>
    bool GetDontShowWarningStatus();

    /// <summary>
    /// Update "dont show warning" to true for actual user
    /// </summary>
    void SetDontShowWarningForCurrentUser();
}
