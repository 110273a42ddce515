using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Model;

/// <summary>
/// Options of a ticket state change: who it is done by and with what message, which checks are
/// skipped, which operation it follows (approval, close, remove, resolve, restore) and what it
/// triggers. The id of the act it creates is written back into CreatedActId.
/// </summary>
public class ChangeTicketStateSettingsModel
{
    public HtmlTextModel Message { get; set; }
    /// <summary>Author of the reopen act; null means the person changing the state.</summary>
    public tPerson ActAuthor { get; set; }
    public int? RequesterId { get; set; }
    public HtmlTextModel RequesterNotice { get; set; }
    public HtmlTextModel ApprovalNoticeModel { get; set; }
    /// <summary>The status transition form's table, written as its own act.</summary>
    public HtmlTextModel StatusChangeFormTable { get; set; }
    public CostModel Cost { get; set; }
    public string CreatedByMachine { get; set; }
    public int? CreatedByProcessPid { get; set; }
    public bool IgnoreRights { get; set; }
    public bool IgnoreRequiredColumns { get; set; }
    public bool IgnoreApprovalCheck { get; set; }
    public bool IsAfterApproval { get; set; }
    public bool IsAfterClose { get; set; }
    public bool IsAfterRemove { get; set; }
    public bool IsAfterResolve { get; set; }
    public bool IsAfterRestoreRemoved { get; set; }
    /// <summary>Records the state change in the ticket's change log.</summary>
    public bool LogChange { get; set; } = true;
    /// <summary>Lets the new state move the ticket to its solver group.</summary>
    public bool SolverGroupChangeEnabled { get; set; } = true;
    public bool SolverReopen { get; set; }
    public bool NotifyUserOnReopen { get; set; }
    /// <summary>Id of the act the state change created.</summary>
    public int? CreatedActId { get; set; }
}
