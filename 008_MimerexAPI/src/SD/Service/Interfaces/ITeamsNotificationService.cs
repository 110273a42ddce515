/*
 * Has same-named counterparts for most INotificationService events that send Teams cards. These
 * counterparts take loaded tHdTicket, tAct, tPerson and vHdSectionPerson objects rather than bare
 * ids and message text. Single notifications go through CheckAndSendSingle, summaries for a list
 * of ticket ids go through CheckAndSendSingleSummary, and custom cards go through the
 * SendSingleCustom overloads. The Task-returning members marked JobExpiration(1) have the same
 * parameters as those senders but without defaults, and SendNotificationByTeams delivers a
 * CardModel to one person.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;
using Mimerex.API.Setting.Hangfire;

namespace Mimerex.API.SD.Service.Interfaces;

public interface ITeamsNotificationService
{
    /// <summary>
    /// Receives the requester and the requester's vHdSectionPerson settings along with the ticket,
    /// whereas the subscriber variant receives only the act id and ticket.
    /// </summary>
    public void NotifyOnTicketResolved(int actId, tHdTicket ticket, tPerson requester, vHdSectionPerson requesterSettings);
    public void NotifySubscribersOnTicketResolved(int actId, tHdTicket ticket);
    public void NotifyOnTicketAccepted(tHdTicket ticket);
    public void NotifyOnTicketRejected(tHdTicket ticket);
    public void NotifyOnTicketExpired(tHdTicket ticket);
    public void NotifyOnTicketApprovalCanceled(tHdTicket ticket);
    public void NotifyOnTicketApprovalItem(tHdTicket ticket, int ticketApprovalItemId, int? personId);
    public void NotifyOnTicketApprovalItemFinished(tHdTicket ticket, int ticketApprovalItemId, tHdTicketApprovalItem approvalItem);
    public void NotifyOnTicketStateChange(tHdTicket ticket);
    public void NotifyOnChildOrBlocksResolvedTicket(tHdTicket resolvedTicket);
    /// <summary>
    /// notifySolvers defaults to true, as in INotificationService.NotifyOnTicketCreated.
    /// </summary>
    public void NotifyOnTicketCreated(tAct act, tHdTicket ticket, bool notifyUser, bool notifySolvers = true);
    public void NotifyOnMessageSent(tHdTicket ticket, tAct act, int sendNewMessageNotification);
    public void NotifyOnTicketPassed(tAct act, tHdTicket ticket, int oldSolverPersonId, int newSolverPersonId, int oldSolverGroupId, int newSolverGroupId, int? actingPersonId = null);
    public void NotifyOnTicketSectionChanged(tAct act, tHdTicket ticket);
    public void NotifyOnTicketDeadlineChanged(int actId, tHdTicket ticket, DateTime newDeadline, vHdSectionPerson requesterSettings, bool notifyRequester);
    public void NotifySubscribersOnTicketDeadlineChanged(int actId, tHdTicket ticket, DateTime newDeadline);
    public void NotifyOnTicketUserOpen(int actId, tHdTicket ticket, bool sendToSubscribers);
    public void NotifyOnTicketSolverOpen(tHdTicket ticket, int actId, vHdSectionPerson requesterSettings);
    public void NotifySubscribersOnTicketOpen(int actId, tHdTicket ticket);
    /// <summary>
    /// actId defaults to 0 and authorName to null, so a mention can be sent without an act or an
    /// author.
    /// </summary>
    public void NotifyOnMention(tHdTicket ticket, IEnumerable<int> mentionedPersonIds, MentionContext context, int actId = 0, string? authorName = null);
    /// <summary>
    /// localize defaults to true, cardType to CardType.TicketNotification and actId to 0.
    /// </summary>
    public void CheckAndSendSingle(tPerson user, tHdTicket ticket, string message, bool localize = true, CardType cardType = CardType.TicketNotification, int actId = 0);

    void SendSingleCustom(int toPersonId, string subject, string notificationText, string buttonText, string buttonLink, int? iconId, int? iconColor);
    /// <summary>
    /// This overload takes a complete card as JSON instead of separate subject, text, button and
    /// icon values.
    /// </summary>
    void SendSingleCustom(int toPersonId, string cardJson);
    void CheckAndSendSingleSummary(tPerson user, List<int> tickets, string message);
    IEnumerable<tPerson> GetRecipientList(IEnumerable<int> recipients);
    /// <summary>
    /// Has no defaults, so every argument that CheckAndSendSingle leaves optional must be passed
    /// here.
    /// </summary>
    [JobExpiration(1)]
    Task SendSingleCommonHangfireTask(tPerson user, tHdTicket ticket, string message, bool localize, CardType cardType, int actId);
    [JobExpiration(1)]
    Task SendSummaryCommonHangfireTask(tPerson user, List<int> tickets, string message);
    [JobExpiration(1)]
    Task SendNotificationByTeams(tPerson azurePerson, CardModel card, bool ignoreExceptions = true);
    [JobExpiration(1)]
    Task SendCustomHangfireTask(int toPersonId, string subject, string notificationText, string buttonText, string buttonLink, int? iconId, int? iconColor);
}
