/*
 * Declares one entry point for each ticket event that triggers notifications: creation, sent
 * messages and replies, approvals, state changes, resolution, reopening, passing to another
 * solver, deadline and section changes, expiry, mentions and rejected incoming mail. Most methods
 * take ids, and some also take plain and HTML message text. The two rejection methods instead take
 * the raw mail fields as strings, and their AttachmentCollection comes from System.Net.Mail rather
 * than Rebex.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;
using System.Net.Mail;

namespace Mimerex.API.SD.Service.Interfaces;

public interface INotificationService
{
    public void NotifyOnChildOrBlocksResolvedTicket(int resolvedTicketId);
    public void NotifyOnMessageSent(int actId, int sendNewMessageNotification);
    public void NotifyOnReplyReceived(int originalActId, int replyActId);
    public void NotifyOnTicketAccepted(int ticketApprovalItemId);
    public void NotifyOnTicketApprovalCanceled(int ticketId);
    public void NotifyOnTicketApprovalItem(int ticketApprovalItemId, int? personId = null);
    public void NotifyOnTicketApprovalItemFinished(int ticketApprovalItemId);
    /// <summary>
    /// notifySolvers defaults to true, while notifyUser must always be given.
    /// </summary>
    public void NotifyOnTicketCreated(int actId, bool notifyUser, bool notifySolvers = true);
    public void NotifyOnTicketDeadlineChanged(int actId, DateTime oldDeadline, DateTime newDeadline, string message, string htmlMessage, bool notifyRequester = true);
    public void NotifyOnTicketExpired(int ticketId);
    /// <summary>
    /// Takes the old and new solver person and solver group as separate ints. actingPersonId is
    /// optional.
    /// </summary>
    public void NotifyOnTicketPassed(int actId, int oldSolverPersonId, int newSolverPersonId, int oldSolverGroupId, int newSolverGroupId, string message, string htmlMessage, int? actingPersonId = null);
    public void NotifyOnTicketRejected(int ticketApprovalItemId);
    public void NotifyOnTicketResolved(int actId, string message, string htmlMessage);
    public void NotifyOnTicketSectionChanged(int actId, int newSectionId, string message, string htmlMessage);
    public void NotifyOnTicketSolverOpen(int actId, string message, string htmlMessage);
    /// <summary>
    /// actId and stateId are optional nullable ints, and isAfterApproval defaults to false.
    /// </summary>
    public void NotifyOnTicketStateChange(int ticketId, int? actId = null, bool isAfterApproval = false, int? stateId = null);
    public void NotifyOnTicketUserOpen(int actId, string message, string htmlMessage, bool sendToSubscribers);
    public void NotifySubscribersOnTicketDeadlineChanged(int actId, DateTime newDeadline, string message, string htmlMessage);
    public void NotifySubscribersOnTicketOpen(int actId, string message, string htmlMessage);
    public void NotifySubscribersOnTicketResolved(int actId, string message, string htmlMessage);
    public void NotifyUserOnMessageRejected(int sectionId, string fromName, string fromEmail, string mailTo, string mailSent, string mailMessageId, string mailSubject, string mailBody, string mailBodyHtml, AttachmentCollection attachments);
    public void NotifyUserOnOpenRejected(int ticketId, int sectionId, string fromName, string fromEmail, string mailTo, string mailCC, string mailSent, string mailMessageId, string mailSubject, string mailBody, string ticketMark);
    public void NotifyOnMention(int ticketId, int actId, IEnumerable<int> mentionedPersonIds, string authorName, MentionContext context);
}
