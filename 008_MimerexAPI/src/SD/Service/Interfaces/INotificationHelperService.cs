/*
 * Declares the helpers that email notification code uses to build and send messages. They assemble
 * plain-text and HTML bodies from head, style, content and end fragments, fill ticket, requester,
 * requested-for, solver, service and SLA values into subject and body, attach documents and
 * embedded pictures, resolve recipients and addresses, and send or record the result. Many members
 * take subject, body and htmlBody by ref, so a caller can pass its working strings through a chain
 * of Process calls and each call can replace them in place. Mail types come from Rebex.Mail,
 * Attachment is aliased to the application's own model type, and TicketState is aliased to the
 * database model.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;
using Rebex.Mail;
using MailMessage = Rebex.Mail.MailMessage;
using System.Globalization;
using Attachment = Mimerex.API.Common.Model.Attachment;

namespace Mimerex.API.SD.Service.Interfaces;

using TicketState = Mimerex.API.Common.Model.Database.TicketState;

public interface INotificationHelperService
{
    /// <summary>
    /// The message is passed by ref, so the implementation can replace the caller's MailMessage
    /// instance and not only change it. inlineImages and documents are optional and default to
    /// null.
    /// </summary>
    void AddContentToEmail(ref MailMessage mailMessage, string plaintextContent, string htmlContent, IEnumerable<Attachment> inlineImages = null, IEnumerable<tDocument>? documents = null);
    public string CreateCancelNotificationsLink(int personId, int ticketId, bool text = false);
    public string CreateReopenLimitLine(DateTime? ticketResolved, double? sectionUserReopenDays, string timeZone, IFormatProvider dateTimeFormat);
    /// <summary>
    /// Both body and attachments are passed by ref, so the call can rewrite the caller's body text
    /// and swap its attachment list, and it also returns a string.
    /// </summary>
    public string EncodeEmbeddedPictures(ref string body, ref List<Attachment> attachments);
    public string GetAttachmentNames(int actId);
    public string GetClearHtmlHead();
    public string GetHtmlStyles();
    public string GetHtmlContent(string htmlMsg);
    public string GetHtmlEnd();
    /// <summary>
    /// The overload below takes the same string plus replaceNewLine, which controls newline
    /// handling.
    /// </summary>
    public string GetHtmlFriendly(string s);
    public string GetHtmlFriendly(string s, bool replaceNewLine);
    /// <summary>
    /// Takes the same model, field selection, time zone and format provider as GetTicketTable, so
    /// the HTML and text tables can be built from one set of inputs. The last optional argument is
    /// a ticket detail URL here and a first-reaction text there.
    /// </summary>
    public string GetHtmlTicketTable(NotificationModel model, TicketField fields, string timeZone, IFormatProvider dateTimeFormat, bool showTimeShift = false, string ticketDetailUrl = null);
    public string GetOriginalMessage(tAct act, string timeZone, IFormatProvider dateTimeFormat, bool fillFromEmail = true, bool fillTimeShift = true, string attachmentList = "");
    /// <summary>
    /// Has the same parameters as GetOriginalMessage and is the HTML variant of it.
    /// </summary>
    public string GetOriginalMessageHtml(tAct act, string timeZone, IFormatProvider dateTimeFormat, bool fillFromEmail = true, bool fillTimeShift = true, string attachmentList = "");
    /// <summary>
    /// Turns a fields string into the TicketField value that GetHtmlTicketTable and GetTicketTable
    /// accept.
    /// </summary>
    public TicketField GetTicketFields(string fields);
    public string GetTicketTable(NotificationModel model, TicketField fields, string timeZone, IFormatProvider dateTimeFormat, bool showTimeShift = false, string firstReaction = null);
    public string GetTicketUrl(int ticketId);
    /// <summary>
    /// attachments is passed by ref so the call can change the caller's list, and extractBody
    /// defaults to true.
    /// </summary>
    public string InsertHtmlIncludingPictures(string htmlAtStart, string originalHtml, string comment, int actId, ref List<Attachment> attachments, bool extractBody = true);
    /// <summary>
    /// addFeedbackFormImages is an out parameter, so it is always assigned before a normal return
    /// and the caller does not need to set it first.
    /// </summary>
    public void ProcessFeedback(int ticketId, ref string body, ref string htmlBody, out bool addFeedbackFormImages, string imgSatisfiedId, string imgUnsatisfiedId);
    /// <summary>
    /// The Process methods share one shape: subject, body and htmlBody by ref, plus locale and
    /// timezone for formatting. They differ in the id that selects the data: ticket, requester,
    /// requested-for person, section, SLA or solver.
    /// </summary>
    public void ProcessTicketCustomColumnVariables(int ticketId, ref string subject, ref string body, ref string htmlBody, CultureInfo locale, string timezone);
    public void ProcessTicketRequestedForCustomColumnVariables(ref string subject, ref string body, ref string htmlBody, int requestedForPersonId, CultureInfo locale, string timezone);
    public void ProcessTicketRequestedForVariables(int ticketId, ref string subject, ref string body, ref string htmlBody, int requestedForPersonId, CultureInfo locale, string timezone);
    public void ProcessTicketRequesterCustomColumnVariables(ref string subject, ref string body, ref string htmlBody, int requesterId, CultureInfo locale, string timezone);
    public void ProcessTicketRequesterVariables(int ticketId, ref string subject, ref string body, ref string htmlBody, int requesterId, CultureInfo locale, string timezone);
    public void ProcessTicketServiceCustomColumnVariables(int sectionId, ref string subject, ref string body, ref string htmlBody, CultureInfo locale, string timezone);
    public void ProcessTicketSlaCustomColumnVariables(int slaId, ref string subject, ref string body, ref string htmlBody, CultureInfo locale, string timezone);
    /// <summary>
    /// solverId is nullable, so a caller can pass a ticket that has no solver.
    /// </summary>
    public void ProcessTicketSolverVariables(int ticketId, ref string subject, ref string body, ref string htmlBody, int? solverId, CultureInfo locale, string timezone);
    public (LinkedResource imgSatisfied, LinkedResource imgUnsatisfied) SatisfactionFeedbackHelper();
    public void SendEmails(Dictionary<string, MailMessage> messages);
    public void SetAttachments(MailMessage m, int actId);
    public void SendEmail(MailMessage m);
    public IEnumerable<tDocument> GetApprovalAcceptedOrRejectedDocuments(int approvalItemId, bool includeEmbeddedImages = true);
    public IEnumerable<tDocument> GetActDocuments(int actId);
    public string GetMessageForApprover(int ticketId, int approvalItemId, int personId, int localeId, bool html);
    /// <summary>
    /// actTo, multipleRecipents and message are optional, with defaults of null, false and null.
    /// </summary>
    public void UpdateMailNotificationInDb(int actId, string htmlBody, string actTo = null, bool multipleRecipents = false, MailMessage message = null);
    public CultureInfo GetCultureInfo(int? localeId);
    public string CropSubject(string subject);
    public string BuildApprovalItemFinishedHtmlNotification(tHdTicketApprovalItem.ApprovalResult approvalResult, tHdTicketApprovalItem approvalItem, tHdTicketApproval approval, tPerson approver, tHdTicket ticket, tHdSection section, string subject, int localeId, string timeZone, IFormatProvider dateTimeFormat);
    public List<int> GetDataActIdsFromMessage(string message);
    public void SaveMailMessageNotificationToDb(MailMessage msg, int ticketId, bool senderSystem = false);
    public DateTime GetContactDeadline(DateTime ticketCreated, double hours, int? openingHoursId);
    public void AppendDeadlineCanVaryMessagePart(int ticketId, ref string textBody, ref string htmlBody, IEnumerable<TicketState> slaPausingStates);
    /// <summary>
    /// message is passed by ref and sameTimeZone is an out parameter that is always assigned before
    /// a normal return.
    /// </summary>
    public void GetRecipients(IEnumerable<tPerson> recipients, Rebex.Mime.Headers.MailAddress sectionMailAdress, ref MailMessage message, out bool sameTimeZone);
    public List<tPerson> AddUniqueUsersToList(List<tPerson> usersToAdd, List<tPerson> existingList);
    /// <summary>
    /// There are two overloads: this one searches an address list held in a string, and the next
    /// one searches a Rebex MailAddressCollection.
    /// </summary>
    public bool ContainsMailAddress(string mailAddressList, string mailToFind);
    public bool ContainsMailAddress(Rebex.Mime.Headers.MailAddressCollection mailAddressList, string mailToFind);
    public Rebex.Mime.Headers.MailAddressCollection CombineMailAddressList(string to, string cc, string from);
    public Rebex.Mime.Headers.MailAddress TryMailAddress(string mailString, string mailStringDisplayName = null);
    public string TrimLeftResponseForward(string text);
    public void SendMailAsBccInBatches(MailMessage m, List<string> recipients);
    /// <summary>
    /// Takes the message by ref, like AddContentToEmail.
    /// </summary>
    public void AddXMimerexMessageIdHeader(ref MailMessage mailMessage);
    public Rebex.Mime.Headers.MailAddress TryGetRequesterMailAddressForNotification(int ticketId);
}
