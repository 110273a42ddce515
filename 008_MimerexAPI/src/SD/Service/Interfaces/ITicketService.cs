/*
 * Provides ticket lookups and operations. These cover approval status, state names in a section's
 * language, name and change-state templates, custom ticket lists, full-text updates, change
 * records, feedback URLs, column values, solver or operator resolution, read flags, merged ticket
 * ids and a ticket count. The IsApprovalInProgress overloads accept either an id or a loaded
 * tHdTicket.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Service.Interfaces;

public interface ITicketService
{
    public bool IsApprovalInProgress(int ticketId);
    public bool IsApprovalInProgress(tHdTicket ticket);
    public string GetStateNameInSectionLanguage(TicketStateBehavior.BehaviorId behaviorId, int ticketId, int sectionLanguageId);
    public string GetTicketNameTemplate(int sectionId);
    public tHdTicket GetById(int ticketId);
    /// <summary>
    /// html chooses between the HTML and plain-text template. requesterNotice, isAfterApproval and
    /// commentActId are optional.
    /// </summary>
    public string GetChangeStateTemplate(int ticketId, int stateId, int localeId, bool html, HtmlTextModel requesterNotice = null, bool isAfterApproval = false, int? commentActId = null);
    /// <summary>
    /// personId is nullable, and maxRecords caps the number of rows requested.
    /// </summary>
    public IEnumerable<object> GetCustomTicketList(string columns, string filterCondition, string sorting, int localeId, int maxRecords, int? personId);
    public void UpdateFts(int ticketId);
    /// <summary>
    /// Has the same signature as the second ITicketChangeService.NewChange overload.
    /// </summary>
    public int NewChange(int ticketId, int personId, string tableName, string columnName, object oldValue, object newValue, int? columnId = null);
    public string GetFeedbackUrl(int ticketId);
    public string ForeignKeyInfo(int ticketId, string columnName);
    public void UpdateColumnValue(int ticketId, string columnName, string newValue);
    /// <summary>
    /// teams defaults to false.
    /// </summary>
    public IEnumerable<tPerson> GetTicketSolverOrOperators(string expression, int actId, bool teams = false);
    public tHdTicket GetByMessageTagInText(string text);
    public bool HasClosedAllChildRequests(int ticketId);
    public void MarkAsRead(int ticketId);
    public void MarkAsUnread(int ticketId);
    /// <summary>
    /// The CancellationToken defaults to default, unlike the other async members, which require
    /// one.
    /// </summary>
    public Task<int> GetTicketCountWithInternalTargetWithinLast12MonthsAsync(CancellationToken cancellationToken = default);
    Task<int?> GetRequesterIdAsync(int ticketId, CancellationToken cancellationToken);
    Task MarkAsReadAsync(int ticketId, CancellationToken cancellationToken);
    Task<int> GetMergedTicketIdAsync(int id, CancellationToken cancellationToken);
}
