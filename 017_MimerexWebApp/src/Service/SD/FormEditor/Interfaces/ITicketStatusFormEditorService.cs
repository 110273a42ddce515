using Mimerex.WebApp.Models.Sections.FormEditor;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.SD.FormEditor.Interfaces;

/// <summary>
/// Contract for the form shown when a ticket moves into a state, identified by process and state.
/// The two nullable comment flags travel into both loading and editing.
/// </summary>
public interface ITicketStatusFormEditorService
{
    /// <summary>
    /// Loads form view data of the ticket state
    /// </summary>
    /// <param name="processId">Unique identifier of process</param>
    /// <param name="stateId">Unique identifier of state</param>
    /// <param name="localeId">Current language</param>
    /// <param name="showCommentForApprover">Show comment for approver</param>
    /// <param name="showCommentForRequester">Show comment for requester</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>StateFormViewData</returns>
    Task<StateFormViewData> LoadFormViewAsync(int processId, int stateId, int localeId, bool? showCommentForApprover, bool? showCommentForRequester, CancellationToken cancellationToken);

    /// <summary>
    /// Gets all data for form editor
    /// </summary>
    /// <param name="processId">Unique identifier of process</param>
    /// <param name="stateId">Unique identifier of state</param>
    /// <param name="showCommentForApprover">Show comment for approver</param>
    /// <param name="showCommentForRequester">Show comment for requester</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>SectionFormEditorModel</returns>
    Task<SectionFormEditorModel> GetFormEditorDataAsync(int processId, int stateId, bool? showCommentForApprover, bool? showCommentForRequester, CancellationToken cancellationToken);

    /// <summary>
    /// Updates all data for form editor
    /// </summary>
    /// <param name="model">SectionFormEditorModel</param>
    /// <param name="cancellationToken">Cancellation token</param>
    Task UpdateFormAsync(SectionFormEditorModel model, CancellationToken cancellationToken);

    /// <summary>
    /// Loads detail of the text block by its Id
    /// </summary>
    /// <param name="textBlockId">Unique identifier of text block</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>TextBlockModel</returns>
    Task<TextBlockModel> GetTextBlockByIdAsync(int textBlockId, CancellationToken cancellationToken);
}
