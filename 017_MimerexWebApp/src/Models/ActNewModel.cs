/*
 * Builds a new ticket act (a note, a phone call or an e-mail message) and submits it, either from
 * posted form data or from an earlier act being replied to or forwarded. Constructors chain: the
 * (ticketId, type) one sets the kind, sender, timestamps and upload ids, the SendingModes one adds
 * e-mail defaults and calls PrepareMessage, and the act-based one then derives subject, recipients
 * and quoted text. Files live in a temporary document store under two keys:
 * Attachments.UniqueUploadId for ordinary attachments and UniqueUploadId for in-text images.
 * Execute saves an act through Act.Create, and ValidateAndExecute sends a message in a transaction
 * and turns the outcome into a controller result. Both finish with ChangeStateFromAct.
 */
using Mimerex.API.SD;
using Mimerex.API.SD.Model;
using Mimerex.Global;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Exceptions;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Interfaces;
using Dapper;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net;

namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// Extends tAct with form-only fields for message text, recipients, attachments, state
    /// preselection and requester translation data.
    /// </summary>
    public class ActNewModel : tAct
    {
        /// <summary>
        /// Cache for the signature HTML. The Signature getter fills it on first use and keeps it.
        /// </summary>
        private string _signature;

        /*---------- Begin Message Properties ---------*/

        [Display(ResourceType = typeof(Localization), Name = "Subject")]
        public string Subject { get; set; }

        [Display(ResourceType = typeof(Localization), Name = "Text")]
        public string Text { get; set; }

        public WorkTimeCostModel Cost { get; set; }

        [Display(ResourceType = typeof(Localization), Name = "Attachments")]
        public AttachmentsModel Attachments { get; set; }

        /// <summary>
        /// Key for in-text images in the temporary document store. It is separate from
        /// Attachments.UniqueUploadId, and both keys are merged when the act is saved or sent.
        /// </summary>
        public Guid UniqueUploadId { get; set; }

        public bool OpenedFromDiary { get; set; }

        /// <summary>
        /// Set by ChangeStateFromAct when the chosen state needs the state-change window.
        /// ValidateAndExecute then redirects there instead of finishing normally.
        /// </summary>
        public bool OpenMoveToStateWindow { get; set; }

        /// <summary>
        /// Important takes precedence over RequestSolution: when both are true, the act mark
        /// becomes Important.
        /// </summary>
        public bool Important { get; set; }

        public bool RequestSolution { get; set; }

        /// <summary>
        /// Picks the partial view over the full view in BasicReturn, and a 204 result over a
        /// redirect after a successful send.
        /// </summary>
        public bool IsAjaxRequest { get; set; }

        /// <summary>
        /// None is -1, so SendMessage has the value 0 and is the default for a model bound without
        /// a mode.
        /// </summary>
        public enum SendingModes { None = -1, SendMessage, ReplyMessage, ForwardMessage, ForwardTicket, ReplyToAll };

        public SendingModes SendingMode { get; set; }

        /*---------- End Message Properties ---------*/


        /*---------- Begin Note Properties ---------*/
        public bool ShowAsNote { get { return Type == tActKind.ActKind.PersonalNote; } }
        /*---------- End Note Properties ---------*/


        /*---------- Begin Telephone Call Properties ---------*/
        public bool ShowAsMessage { get { return Type == tActKind.ActKind.PhoneCall; } }
        /*---------- End Telephone Call Properties ---------*/


        /*---------- Begin New Act Properties ---------*/
        public bool ShowAsNewAct { get { return Type != tActKind.ActKind.PersonalNote && Type != tActKind.ActKind.PhoneCall; } }
        /*---------- End New Act Properties ---------*/


        public bool IsUserOnlyReader()
        {
            // True when the user has a reader or follower role on the ticket and none of the
            // solver, operator, manager or approval roles. With no Ticket, a null id is passed on.
            return PersonPrincipal.CurrentPerson.HaveTicketRole(Ticket?.iHdTicketId, null, tPerson.TicketRoles.SectionReader | tPerson.TicketRoles.TicketFollower) &&
                   !PersonPrincipal.CurrentPerson.HaveTicketRole(Ticket?.iHdTicketId, null, tPerson.TicketRoles.SectionSolver | tPerson.TicketRoles.SectionOperator | tPerson.TicketRoles.SectionManager |
                                                                                            tPerson.TicketRoles.TicketSolver | tPerson.TicketRoles.TicketApprovalAuthority |
                                                                                            tPerson.TicketRoles.TicketSolverGroupMember);
        }

        public bool IsOnlyAnyRequesterRole()
        {
            // Returns false without a ticket, before the role check runs.
            return (Ticket != null) && PersonPrincipal.CurrentPerson.IsOnlyTicketAnyRequesterRole(Ticket?.iHdTicketId ?? 0);
        }

        public bool HaveUserSectionTeamRole()
        {
            // Same role family as IsUserOnlyReader, plus SectionExceptionalSolver, and with false
            // as the extra argument to HaveTicketRole.
            return PersonPrincipal.CurrentPerson.HaveTicketRole(Ticket?.iHdTicketId, null, tPerson.TicketRoles.SectionSolver |
                                                                                           tPerson.TicketRoles.SectionOperator |
                                                                                           tPerson.TicketRoles.SectionManager |
                                                                                           tPerson.TicketRoles.TicketSolver |
                                                                                           tPerson.TicketRoles.TicketApprovalAuthority |
                                                                                           tPerson.TicketRoles.SectionExceptionalSolver |
                                                                                           tPerson.TicketRoles.TicketSolverGroupMember, false);
        }

        public override string ToString()
        {
            // Yields the localized kind name, " - ", then the ticket's own text.
            return tActKind.ActKindToString((tActKind.ActKind?)Type) + " - " + Ticket.ToString();
        }


        /*---------- Begin Forward, Reply Message Properties ---------*/
        [Display(ResourceType = typeof(Localization), Name = "DateTime")]
        public CustomDateTimeModel DatetimeOfCreate { get; set; }

        [Display(ResourceType = typeof(Localization), Name = "To")]
        public string RecipientsTo { get; set; }

        [Display(ResourceType = typeof(Localization), Name = "Copy")]
        public string RecipientsCc { get; set; }

        /// <summary>
        /// Set to true by the message constructor and passed to SendMessageSettingsModel when
        /// sending.
        /// </summary>
        public bool WaitForReply { get; set; }

        public int OpenedFromActId { get; set; }

        public string OpenedFromActKind { get; set; }

        public bool FocusMessage { get; set; }

        // Display only.
        public string MailToParameter
        {
            get
            {
                // For a new message the To part is left empty because the script adds addresses,
                // and only the ticket's section e-mail goes into cc.
                if (SendingMode == SendingModes.SendMessage)
                {
                    return String.Format("mailto:{0}?cc={1}&subject={2}",
                                                    // all emails has been already added by Javascript
                                                    Uri.EscapeDataString(""),
                                                    Uri.EscapeDataString(tHdTicket.GetSectionEmail(Ticket.iHdTicketId)),
                                                    Uri.EscapeDataString(string.IsNullOrEmpty(Subject) ? "" : Subject));
                }
                else
                {
                    // Other modes send the plain-text body, capped at 3000 characters and preceded
                    // by two line breaks. The section e-mail is appended to any existing Cc after
                    // "; ".
                    string strMsg = Mimerex.API.Utils.HtmlUtils.StripHtml(Text);
                    string strParam = String.Format("mailto:{0}?cc={1}&subject={2}&body={3}",
                                                    Uri.EscapeDataString(string.IsNullOrEmpty(RecipientsTo) ? "" : RecipientsTo),
                                                    Uri.EscapeDataString(string.IsNullOrEmpty(RecipientsCc) ? tHdTicket.GetSectionEmail(Ticket.iHdTicketId) : RecipientsCc + "; " + tHdTicket.GetSectionEmail(Ticket.iHdTicketId)),
                                                    Uri.EscapeDataString(string.IsNullOrEmpty(Subject) ? "" : Subject),
                                                    Uri.EscapeDataString(string.IsNullOrEmpty(strMsg) ? "" : "\r\n\r\n" + strMsg.Substring(0, strMsg.Length > 3000 ? 3000 : strMsg.Length)));

                    // Caps the link at 2046 characters: it is cut to 2043 and "..." is added. If a
                    // '%' sits in positions 2040–2042, the cut moves back before it so no half
                    // escape is left. For example, with a '%' at 2040 and another at 2037 (as in a
                    // two-byte character "%C3%A9"), the cut lands at 2037 and drops the whole
                    // encoded character.
                    if (strParam.Length > 2046)
                    {
                        strParam = strParam.Substring(0, 2043); //trim param to max length      

                        // IndexOf returns the first '%' in the last three kept characters, or -1
                        // when there is none.
                        int nPosEscChar = strParam.Substring(2040, 3).IndexOf("%");
                        if (nPosEscChar >= 0)
                        {
                            nPosEscChar = nPosEscChar + 2040;
                            // Steps back three characters at a time across neighbouring escape
                            // triples.
                            while (strParam[nPosEscChar - 3] == '%')
                                nPosEscChar = nPosEscChar - 3;

                            strParam = strParam.Substring(0, nPosEscChar); //trim param to not cut escape character     
                        }

                        strParam = strParam + "...";
                    }

                    return strParam;
                }
            }
        }

        public SharedPersonModel SharedPerson { get; set; }

        /// <summary>
        /// Maps the mode to a localized label. SendMessage and None fall to the default send label.
        /// </summary>
        public string SendingModeReadable
        {
            get
            {
                switch (SendingMode)
                {
                    case SendingModes.ReplyMessage: return Localization.Reply;
                    case SendingModes.ReplyToAll: return Localization.ReplyAll;
                    case SendingModes.ForwardMessage: return Localization.Forward;
                    case SendingModes.ForwardTicket: return Localization.ForwardRequest;
                    default: return Localization.SendMessage;
                }
            }
        }

        /// <summary>
        /// Act id used for the diary redirect after a successful send.
        /// </summary>
        public int ActId { get; set; }
        /// <summary>
        /// The act being replied to or forwarded. Only the act-based constructor sets it, before
        /// PrepareReply and the forward branch read it.
        /// </summary>
        private tAct ReactAct { get; set; }

        public bool CanSendKnowledge => PersonPrincipal.CurrentPerson.HaveAnySectionAnyRole();

        public int SelectedStateId { get; set; }

        public bool StateChangePreselected { get; set; }

        public bool IsHtml { get; set; }
        /// <summary>
        /// Database id of the person matched to the To address in the send constructor, or 0 when
        /// no person matches.
        /// </summary>
        public int FirstRecipientToId { get; set; }

        /// <summary>
        /// Header of the quoted original message, built by tAct.PrepareHtmlHead from the head split
        /// out of the rendered original.
        /// </summary>
        public string OriginalMsgHead { get; set; }

        /// <summary>
        /// Escaping passed to RenderOriginalMessage. HTML originals only get '&amp;' turned into
        /// "&amp;amp;", plain text is fully HTML-encoded, and null or empty input comes back
        /// unchanged. For example, ("a &amp; b", true) gives "a &amp;amp; b".
        /// </summary>
        private Func<string, bool, string> _defaultHtmlEscapeFunc = (original, originalIsHtmlCode) =>
        {
            return !string.IsNullOrEmpty(original)
                ? originalIsHtmlCode ? original.Replace("&", "&amp;") : WebUtility.HtmlEncode(original)
                : original;
        };

        /// <summary>
        /// Set to true by RemoveProhibitedAttachments whenever it deletes a file of a disallowed
        /// type.
        /// </summary>
        public bool ProhibitedAttachmentRemoved { get; set; }

        // Default constructor for deserialization from form
        public ActNewModel() { }

        // Base constructor for "NEW"
        public ActNewModel(int ticketId, tActKind.ActKind? type)
        {
            // A missing kind defaults to PhoneCall.
            if (!type.HasValue)
                type = tActKind.ActKind.PhoneCall;

            // The kind id and Type are set from the same value so that they agree.
            liActHdTicketId = ticketId;
            liActKindId = (int)type.Value;
            Type = type;
            ActFromPerson = PersonPrincipal.CurrentPerson;
            liActFromPersonId = PersonPrincipal.CurrentPersonId;
            Cost = new WorkTimeCostModel();
            DatetimeOfCreate = new CustomDateTimeModel(DateTime.UtcNow, true);
            UserRead = false;
            Attachments = new AttachmentsModel();
            // A fresh GUID per model, so in-text uploads of different drafts do not share a store
            // key.
            UniqueUploadId = Guid.NewGuid();
            Text = "";
            Important = RequestSolution = false;
            // Requester language and contact fields are filled only when both translation flags
            // are true. They are read from Ticket.RequesterPerson.
            if (ActivationHelper.IsAutomaticContentTranslationActivated == true && Mimerex.API.Common.DbProperty.AutomaticContentTranslation_Enabled == true)
            {
                RequesterLanguageAbbr = new System.Globalization.CultureInfo(Ticket.RequesterPerson.LocaleId()).TwoLetterISOLanguageName;
                RequesterLanguageName = Ticket.RequesterPerson.CountryNameLocalized();
                RequesterEmail = Ticket.RequesterPerson.sPersonEmail;
                RequesterId = Ticket.RequesterPerson.iPersonId;
            }
        }

        // Base constructor for "NEW"
        public ActNewModel(int ticketId, SendingModes mode, bool usePlainTextFormat = false)
            : this(ticketId, tActKind.ActKind.Email)
        {
            // Runs after the chained constructor has set the kind to Email. SendingMode and IsHtml
            // are assigned first because PrepareMessage reads them.
            SharedPerson = new SharedPersonModel(PersonPrincipal.CurrentPerson);
            ProhibitedAttachmentRemoved = false;
            FirstRecipientToId = 0;
            IsHtml = true;
            SendingMode = mode;
            WaitForReply = true;
            PrepareMessage(usePlainTextFormat);
        }

        // Constructor for "Reply and Reply-to-all" or Forward
        public ActNewModel(tAct act, SendingModes mode, string to, bool isReplyToRequester)
            : this(act.liActHdTicketId, mode, string.IsNullOrEmpty(act.ActHtml))
        {
            // The chained constructor has already run PrepareMessage, in plain-text format when
            // the original act has no HTML. Without a ticket the model keeps only those defaults.
            if (Ticket == null)
                return;   // Offered ticket was already deleted

            Type = tActKind.ActKind.Email;
            // ReactAct must be set here, before PrepareReply or the forward branch uses it.
            ReactAct = act;
            switch (SendingMode)
            {
                case SendingModes.ReplyMessage:
                    PrepareReply();
                    if (to != null)
                        RecipientsTo = to.Split(';')[0];
                    break;

                case SendingModes.ReplyToAll:
                    PrepareReply();
                    if (to != null)
                        RecipientsTo = to.Split(';')[0];

                    List<EmailModel> emailsTo = new List<EmailModel>();
                    List<EmailModel> emailsCc = new List<EmailModel>();

                    EmailModel savedEmail = null;

                    // Builds reply-all recipients from the original To and Cc, leaving out the
                    // user's own addresses (primary and Email2).
                    if (!string.IsNullOrEmpty(ReactAct.sActToEmail))
                    {
                        string section1 = PersonPrincipal.CurrentPerson.sPersonEmail;
                        string section2 = PersonPrincipal.CurrentPerson.Email2;

                        // If the current To contains one of the user's addresses, it is parked in
                        // savedEmail and To is cleared. This way the user replies to themselves
                        // only when no one else remains.
                        if (RecipientsTo != null && ((section1 != null && RecipientsTo.Contains(section1)) || (section2 != null && RecipientsTo.Contains(section2))))
                        {
                            savedEmail = new EmailModel(RecipientsTo ?? "");
                            RecipientsTo = string.Empty;
                        }

                        // An original To equal to the user's address is kept only as the fallback.
                        // Any address already parked takes priority.
                        if (ReactAct.sActToEmail.Equals(section1, StringComparison.OrdinalIgnoreCase) || ReactAct.sActToEmail.Equals(section2, StringComparison.OrdinalIgnoreCase))
                        {
                            savedEmail ??= new EmailModel(ReactAct.sActToEmail, ReactAct.sActTo);
                        }
                        else
                        {
                            // Otherwise the original To is added as "Name <email>;", but only if
                            // RemoveSectionEmails keeps it as a non-section address and it differs
                            // from the current To.
                            string value = string.Format("{0} <{1}>;", ReactAct.sActTo, ReactAct.sActToEmail);
                            emailsTo.Add(new EmailModel(value));
                            var result = Message.RemoveSectionEmails(emailsTo);

                            if (result.Item1.Count() != 0)
                            {
                                if (!value.Equals(RecipientsTo))
                                {
                                    RecipientsTo += value;
                                }
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(ReactAct.sActTo))
                    {
                        // With no To e-mail but a To text, that text and the current To are parsed
                        // together. The user's addresses are dropped and the rest are joined with
                        // "; ".
                        string values = ReactAct.sActTo;
                        if (!string.IsNullOrEmpty(RecipientsTo))
                            values += "; " + RecipientsTo;

                        emailsTo = Message.ParseMulti(values, true).Item1;

                        RecipientsTo = emailsTo.Where(email => !email.Equals(PersonPrincipal.CurrentPerson.sPersonEmail)
                                                                && !email.Equals(PersonPrincipal.CurrentPerson.Email2))
                                               .Select(email => (string)email)
                                               .Reduce("; ", item => item);
                    }

                    if (!string.IsNullOrEmpty(ReactAct.sActCc))
                    {
                        // Cc gets the same parsing and the same filtering of the user's addresses.
                        emailsCc = Message.ParseMulti(ReactAct.sActCc, true).Item1;

                        RecipientsCc = emailsCc.Where(email => !email.Equals(PersonPrincipal.CurrentPerson.sPersonEmail)
                                                                    && !email.Equals(PersonPrincipal.CurrentPerson.Email2))
                                               .Select(email => (string)email)
                                               .Reduce("; ", item => item);
                    }

                    // When the filtering leaves both lists empty, To falls back to the parked
                    // address. Failing that, it uses the user's own address from the parsed To
                    // list, or else from the Cc list.
                    if (string.IsNullOrEmpty(RecipientsTo) && string.IsNullOrEmpty(RecipientsCc))
                    {
                        if (savedEmail != null)
                        {
                            RecipientsTo = savedEmail.ToString();
                        }
                        else if (emailsTo.Count != 0)
                        {
                            if ((savedEmail = emailsTo.FirstOrDefault(email => email.Equals(PersonPrincipal.CurrentPerson.sPersonEmail) ||
                                                                              email.Equals(PersonPrincipal.CurrentPerson.Email2))) != null)
                            {
                                RecipientsTo = savedEmail.ToString();
                            }
                        }
                        else if (emailsCc.Count != 0)
                        {
                            if ((savedEmail = emailsCc.FirstOrDefault(email => email.Equals(PersonPrincipal.CurrentPerson.sPersonEmail) ||
                                                                               email.Equals(PersonPrincipal.CurrentPerson.Email2))) != null)
                            {
                                RecipientsTo = savedEmail.ToString();
                            }
                        }
                    }

                    // When replying to the requester, ticket participants not already addressed
                    // are added to Cc.
                    if (isReplyToRequester)
                    {
                        IEnumerable<Mimerex.API.Common.Model.Database.tPerson> participants = TicketParticipant.Get(Ticket.iHdTicketId, false);
                        if (participants.Any())
                        {
                            tPerson sender = PersonPrincipal.CurrentPerson;
                            List<string> senderEmails = new List<string>();
                            if (!string.IsNullOrEmpty(sender.sPersonEmail))
                                senderEmails.Add(sender.sPersonEmail);
                            if (!string.IsNullOrEmpty(sender.Email2))
                                senderEmails.Add(sender.Email2);

                            if (RecipientsTo == null)
                                RecipientsTo = string.Empty;

                            if (RecipientsCc == null)
                                RecipientsCc = string.Empty;

                            foreach (Mimerex.API.Common.Model.Database.tPerson participant in participants)
                            {
                                // Participants who share either address with the sender are
                                // skipped.
                                if (!senderEmails.Contains(participant.sPersonEmail) && !senderEmails.Contains(participant.Email2))
                                {
                                    string email = string.Empty;
                                    // Uses the primary e-mail, falls back to Email2, and skips
                                    // participants with neither.
                                    if (participant.sPersonEmail != null && participant.sPersonEmail.Length > 0)
                                        email = participant.sPersonEmail;
                                    else if (participant.Email2 != null && participant.Email2.Length > 0)
                                        email = participant.Email2;
                                    else
                                        continue;

                                    // A substring check on To and Cc avoids duplicates. The "; "
                                    // separator is written only after the first entry, so Cc grows
                                    // from "Ann <a@x>" to "Ann <a@x>; Bob <b@x>".
                                    if (!RecipientsTo.Contains(email) && !RecipientsCc.Contains(email))
                                    {
                                        if (RecipientsCc.Length > 0)
                                            RecipientsCc += string.Format("; {0} <{1}>", participant.sPerson, email);
                                        else
                                            RecipientsCc += string.Format("{0} <{1}>", participant.sPerson, email);
                                    }
                                }
                            }
                        }
                    }
                    break;

                case SendingModes.ForwardMessage:
                    // The subject gets "FW: " and the ticket message tag, after any leading reply
                    // or forward prefixes are removed from the original subject.
                    Subject = Message.GetSubject(Message.RemoveLeadingRefw(ReactAct.sAct), Ticket.sHdTicketMessageTag, "FW: ", 0);

                    //pro formulář v reply/forward originalní zprávu včetně hlavičky - pokud je HTML, bude se vkládat do HTML elementu, jinak do TextArea
                    Text += tAct.ExtractBodyAndHead(tAct.RenderOriginalMessage(ReactAct, 1, _defaultHtmlEscapeFunc), out string msgHead);

                    // The head split off by ExtractBodyAndHead is formatted separately from the
                    // quoted body that was appended to Text.
                    OriginalMsgHead = tAct.PrepareHtmlHead(msgHead);

                    // copy attachments from forwarded act to new act
                    var documentStore = DIContainerAccessor.Get<ITemporaryDocumentsStore>();
                    // The forwarded act's documents are copied into the ordinary attachment
                    // upload.
                    documentStore.CopyFromAct(Attachments.UniqueUploadId, ReactAct.iActId);

                    // For HTML originals, InsertIntextImageTemporaryToHtml places the in-text
                    // images in the in-text upload. Any ordinary attachment with the same
                    // OriginalId is then removed so that image is not sent twice.
                    if (!string.IsNullOrEmpty(ReactAct.ActHtml))
                    {
                        Text = AttachmentHelper.InsertIntextImageTemporaryToHtml(Text, UniqueUploadId);

                        Dictionary<Guid, StreamedDocument> usedFiles = documentStore.GetFiles(UniqueUploadId);
                        Dictionary<Guid, StreamedDocument> files = documentStore.GetFiles(Attachments.UniqueUploadId);
                        foreach (var fileKey in usedFiles.Keys)
                        {
                            foreach (var file in files.Keys)
                            {
                                if (files[file].OriginalId == usedFiles[fileKey].OriginalId)
                                {
                                    documentStore.Remove(Attachments.UniqueUploadId, file);
                                }
                            }
                        }
                    }

                    break;

                default:
                    // SendMessage, ForwardTicket and None reach this branch and throw.
                    throw new NotImplementedException("Branch SendingModes is missing.");
            }

            // The body's HTML entities are decoded while escaped quotes are protected: they are
            // encoded before the decode and restored after it.
            Text = StringLib.HtmlEncodeEscapedQuotes(Text);
            Text = System.Web.HttpUtility.HtmlDecode(Text);
            Text = Text.Replace("&_", "&"); // Ak je v dekodovanom texte prazdny anpersat v atribute <a> (napr. mailto adresa), dekodovanim doslo k poruseniu HTML; opravi sa to uvedenou substituciou
            Text = StringLib.HtmlDecodeEscapedQuotes(Text);

            // Copied documents that are links are dropped, then any file of a disallowed type.
            RemoveLinksFromAttachments();
            RemoveProhibitedAttachments();
        }

        // Constructor for "NEW SMS", Reply-to-email and Forward-ticket
        public ActNewModel(int ticketId, SendingModes mode, string to, string body, int? stateId)
            : this(ticketId, mode)
        {
            // Holds the same mode that the chained constructor already set.
            SendingMode = mode;

            // Only a new message uses the to, body and stateId arguments.
            if (SendingMode == SendingModes.SendMessage)
            {
                if (to != null)
                {
                    RecipientsTo = to.Split(';')[0];
                    // The person lookup uses the full to string, not only its first entry.
                    var personTo = tPerson.Get(null, to); //ak existuje v databaze, tak v diari potom bude treba pouzit ziskany ActIdFirstTo
                    FirstRecipientToId = (personTo == null) ? 0 : personTo.iPersonId;
                }

                if (body != null)
                {
                    // The supplied body is encoded, ends with a line break and is followed by the
                    // signature before in-text images are placed.
                    Text = StringLib.HtmlEncode2(body + "\r\n");
                    Text += Signature;
                    Text = AttachmentHelper.InsertIntextImageTemporaryToHtml(Text, UniqueUploadId);
                }

                // Preselects a target state, which ChangeStateFromAct applies after sending.
                if (stateId != null)
                {
                    SelectedStateId = (int)stateId;
                    StateChangePreselected = true;
                }
            }

            // Repeats the requester translation setup that the base constructor already did, under
            // the same two flags.
            if (ActivationHelper.IsAutomaticContentTranslationActivated == true && Mimerex.API.Common.DbProperty.AutomaticContentTranslation_Enabled == true)
            {
                RequesterLanguageAbbr = new System.Globalization.CultureInfo(Ticket.RequesterPerson.LocaleId()).TwoLetterISOLanguageName;
                RequesterLanguageName = Ticket.RequesterPerson.CountryNameLocalized();
                RequesterEmail = Ticket.RequesterPerson.sPersonEmail;
                RequesterId = Ticket.RequesterPerson.iPersonId;
            }
        }

        /// <summary>
        /// Saves the act through Act.Create. All checks run before anything is written, and a
        /// failed check throws instead of returning.
        /// </summary>
        public void Execute()
        {
            // CreatedByPersonId is set even if a later check throws.
            CreatedByPersonId = PersonPrincipal.CurrentPersonId;

            if (Ticket == null)
                throw new TicketNotFoundException(liActHdTicketId);

            if (!PersonPrincipal.CurrentPerson.CanCreateAct(liActHdTicketId))
                throw new API.SD.Exceptions.ValidationException(Localization.AccessDeniedTextExtended, Ticket.sHdTicket);

            if (liActFromPersonId == null)
                throw new API.SD.Exceptions.ValidationException(nameof(liActFromPersonId), Localization.FillInThisField);

            // An invalid date throws first. Cost is checked only after the date passes, and only
            // when Cost is present.
            if (DatetimeOfCreate.Validate() == false)
            {
                throw new API.SD.Exceptions.ValidationException(nameof(DatetimeOfCreate), Localization.InvalidFormat);
            }
            else if (Cost != null && Cost.Validate() == false)
            {
                throw new API.SD.Exceptions.ValidationException(String.Empty, Localization.InvalidCostFormat);
            }

            // A personal note never has a recipient.
            if (this.liActKindId == (int)tActKind.ActKind.PersonalNote)
            {
                this.liActToPersonId = null;
            }

            // Images embedded in the HTML are processed against the in-text upload before the
            // attachment lists are collected.
            Text = tAct.ProcessHtmlAndImages(Text, UniqueUploadId);
            Cost ??= new WorkTimeCostModel();
            var documentStore = DIContainerAccessor.Get<ITemporaryDocumentsStore>();
            // Ordinary attachments and in-text files are combined with Union, so a repeated entry
            // is sent once.
            var attachments = documentStore.ToApiAttachments(Attachments.UniqueUploadId);
            Attachments?.Validate();
            attachments = attachments.Union(documentStore.ToApiAttachments(UniqueUploadId));
            var htmlTextModel = new Mimerex.API.Common.Model.HtmlTextModel(Text, attachments);
            Mimerex.API.Common.Model.Database.ActMark.ActMarkId? actMark = null;
            // Important wins over RequestSolution, and with neither set the act carries no mark.
            if (Important)
            {
                actMark = Mimerex.API.Common.Model.Database.ActMark.ActMarkId.Important;
            }
            else if (RequestSolution)
            {
                actMark = Mimerex.API.Common.Model.Database.ActMark.ActMarkId.RequestSolution;
            }
            var settings = new ActCreateSettings()
            {
                Cost = Cost?.ToApiCostModel(),
                ShowToRequester = UserRead,
                ActCreated = DatetimeOfCreate.Value,
                WaitingForUser = bWaitingForUser,
                ActMark = actMark
            };
            // The new act's id is stored in iActId. liActKindId is cast to the API enum, and
            // liActFromPersonId was null-checked above.
            iActId = (Mimerex.API.SD.Act.Create(Ticket.iHdTicketId, Subject, htmlTextModel, liActFromPersonId.Value, liActToPersonId,
                                          (Mimerex.API.Common.Model.Database.tActKind.ActKind)liActKindId.Value, settings)).iActId;

            // The state change runs only after the act has been created.
            ChangeStateFromAct();
        }

        private void ChangeStateFromAct()
        {
            // The state changes only when a state was chosen (0 means none), it differs from the
            // current one and the user is not only a requester. If the window is not needed, the
            // state is changed directly.
            if (Ticket.GetCurrentStateId() != SelectedStateId &&
                SelectedStateId != 0 &&
                !IsOnlyAnyRequesterRole())
            {
                OpenMoveToStateWindow = TicketState.ShowStateChangeWindow(Ticket.iHdTicketId, TicketState.Get(SelectedStateId));
                if (OpenMoveToStateWindow == false)
                {
                    Ticket.ChangeState(PersonPrincipal.CurrentPersonId, SelectedStateId, null);
                }
            }
        }

        private string PrepareMessageSubject(string subject, string requestTag)
        {
            // For example, ("Printer broken", "#123") gives "Printer broken (#123)".
            return subject + " (" + requestTag + ")";
        }

        private void PrepareMessage(bool usePlainTextFormat)
        {
            // Without a ticket nothing is prepared, and Text stays as the base constructor left
            // it.
            if (Ticket == null)
                return;

            // A placeholder marks where the signature goes. It is replaced by the signature block
            // at the end, and it is empty when there is no signature.
            Text = (string.IsNullOrEmpty(Signature) ? "" : "$$--signature--$$");

            switch (SendingMode)
            {
                case SendingModes.SendMessage:
                    Subject = PrepareMessageSubject(Ticket.sHdTicket, Ticket.sHdTicketMessageTag);
                    break;

                case SendingModes.ForwardTicket:
                    Subject = PrepareMessageSubject(Ticket.sHdTicket, Ticket.sHdTicketMessageTag);
                    // Forwarding a ticket builds a plain-text digest of all its acts, which is why
                    // the format flag decides IsHtml here.
                    IsHtml = !usePlainTextFormat;

                    // Pripravim obsah zpravy
                    using (var scope = ConnectionScope.Get())
                    {
                        // Three tString rows are loaded by fixed id. The first gives the label
                        // before To lines, the second the label before Cc lines, and the third the
                        // body template.
                        var textStringQry = "SELECT * FROM tString WHERE iStringId = 3";
                        var lineStringQry = "SELECT * FROM tString WHERE iStringId = 46";
                        var signatureStringQry = "SELECT * FROM tString WHERE iStringId = 4";
                        var txt = scope.Connection.Query<tString>(textStringQry, null, scope.Transaction).FirstOrDefault();
                        var signWrap = scope.Connection.Query<tString>(lineStringQry, null, scope.Transaction).FirstOrDefault();
                        var sign = scope.Connection.Query<tString>(signatureStringQry, null, scope.Transaction).FirstOrDefault();
                        // The template replaces the earlier Text. Its own signature marker is
                        // swapped for the internal placeholder.
                        Text = sign.mString.Replace("$$<signature>$$", "$$--signature--$$");

                        // Loads the ticket's acts that are not removed, in the user's locale or
                        // with no locale, newest first.
                        var query = @"SELECT vAct.iActId, vAct.dAct, vAct.sActFrom, vAct.sActTo, vAct.sActCc, vAct.sAct, vAct.mActNotice, tAct.ActHtml
                                    FROM vAct
                                    LEFT JOIN tAct ON vAct.iActId = tAct.iActId
                                    WHERE vAct.liActHdTicketId=@iHdTicketId 
                                        and (ActLocaleId = @localeId OR ActLocaleId IS NULL)
                                        and vAct.dActRemoved is NULL
                                    ORDER BY dAct desc";

                        var acts = scope.Connection.Query<dynamic>(query, new { iHdTicketId = Ticket.iHdTicketId, localeId = PersonPrincipal.CurrentPerson.LocaleId() }, scope.Transaction);
                        foreach (var act in acts)
                        {
                            // Before stripping HTML, the image-tag parts around a cid are turned
                            // into marker pairs so the document id survives. For example, <img
                            // src="[$cid:42$]" /> becomes $$--docID--$$42$$--docID--$$.
                            if (act.ActHtml != null)
                            {
                                act.ActHtml = ((string)act.ActHtml).Replace("<img src=\"[$cid:", "$$--docID--$$");
                                act.ActHtml = ((string)act.ActHtml).Replace("$]\" />", "$$--docID--$$");
                                act.ActHtml = ((string)act.ActHtml).Replace("$]\"></img>", "$$--docID--$$");
                                act.ActHtml = ((string)act.ActHtml).Replace("$]\">", "$$--docID--$$");
                                act.ActHtml = API.Utils.HtmlUtils.StripHtml(act.ActHtml);
                            }
                            else
                            {
                                // Acts without HTML use the notice text, or nothing.
                                if (act.mActNotice != null)
                                    act.ActHtml = act.mActNotice;
                                else
                                    act.ActHtml = "";
                            }
                            // Each act becomes a 50-dash separator, the sender and local time, the
                            // subject, optional To and Cc lines, and the body.
                            Text += "".PadRight(50, '-') + "\r\n";
                            Text += (act.sActFrom != null ? act.sActFrom + ", " : "") + PersonPrincipal.CurrentPerson.ConvertUtcDateToLocal(act.dAct, "g") + "\r\n";
                            Text += (act.sAct ?? "") + "\r\n";
                            if (!string.IsNullOrEmpty(act.sActTo))
                                Text += txt.mString + ": " + act.sActTo + "\r\n";
                            if (!string.IsNullOrEmpty(act.sActCc))
                                Text += signWrap.mString + ": " + act.sActCc + "\r\n";
                            Text += "\r\n" + act.ActHtml + "\r\n";
                        }
                    }

                    var documentStore = DIContainerAccessor.Get<ITemporaryDocumentsStore>();
                    // Copies the ticket's documents into the attachment upload. Item2 lists the
                    // copies, each with its old id, new id and name.
                    var listDup = documentStore.CopyFromTicket(Attachments.UniqueUploadId, Ticket.iHdTicketId).Item2;
                    // The first pass renumbers each marker from the old id to the copy's id, and
                    // the second pass turns those markers into "[name]". Markers whose id is not
                    // listed stay in the text.
                    foreach (var duplicity in listDup)
                    {
                        Text = Text.Replace("$$--docID--$$" + duplicity.id.ToString() + "$$--docID--$$", "$$--docID--$$" + duplicity.duplicityId.ToString() + "$$--docID--$$");
                    }
                    foreach (var duplicity in listDup)
                    {
                        Text = Text.Replace("$$--docID--$$" + duplicity.duplicityId.ToString() + "$$--docID--$$", "[" + duplicity.name + "]");
                    }

                    // Copied files of disallowed types and link-only attachments are dropped
                    // before the message is shown.
                    RemoveProhibitedAttachments();
                    RemoveLinksFromAttachments();
                    break;

                default:
                    IsHtml = !usePlainTextFormat;
                    break;
            }

            // TicketLink is a non-empty literal, so Text is never empty after this. One of the two
            // branches below always applies.
            Text = StringLib.HtmlEncode2(Text);
            Text = TicketLink + Text;
            if (Text != string.Empty && SendingMode != SendingModes.ForwardTicket)
            {
                // Other modes get blank space above the quoted content. A forwarded ticket instead
                // has each "<br />" line wrapped as its own paragraph.
                Text = "<br /> <p />" + Text;
            }
            else if (Text != string.Empty && SendingMode == SendingModes.ForwardTicket)
            {
                Text = "<p>" + Text.Replace("<br />", "</p><p>") + "</p>";
            }
            // The placeholder becomes the signature block.
            Text = Text.Replace("$$--signature--$$", "<div id=\"mimerex-signature\" class=\"mimerex-user-signature\">" + Signature + "</div>");
            // Runs last so the in-text images of the finished body are placed in the in-text
            // upload.
            Text = AttachmentHelper.InsertIntextImageTemporaryToHtml(Text, UniqueUploadId);
        }


        /// <summary>
        /// Loads the user's default signature for the ticket. An empty result is not cached, so it
        /// is fetched again on the next read.
        /// </summary>
        public string Signature
        {
            get
            {
                if (string.IsNullOrEmpty(_signature))
                {
                    _signature = PersonPrincipal.CurrentPerson.DefaultEmailSignatureHtml(Ticket.iHdTicketId);
                }
                return _signature;
            }
        }

        public string TicketLink => $"<em>{Localization.ThisMessageReferences} {Ticket.GetHtmlLink()}</em>.<br>";

        /// <summary>
        /// Removes ordinary attachments that carry a Url, that is, links rather than stored files.
        /// In-text files are left alone.
        /// </summary>
        private void RemoveLinksFromAttachments()
        {
            if (Attachments == null)
                return;

            var documentStore = DIContainerAccessor.Get<ITemporaryDocumentsStore>();
            Dictionary<Guid, StreamedDocument> files = documentStore.GetFiles(Attachments.UniqueUploadId);
            foreach (var file in files)
            {
                if (file.Value.Url != null)
                {
                    documentStore.Remove(Attachments.UniqueUploadId, file.Key);
                }
            }
        }

        /// <summary>
        /// Checks both uploads. In-text files of a disallowed type are also removed from Text, and
        /// any removal sets ProhibitedAttachmentRemoved.
        /// </summary>
        private void RemoveProhibitedAttachments()
        {
            var documentStore = DIContainerAccessor.Get<ITemporaryDocumentsStore>();
            if (Attachments != null)
            {
                Dictionary<Guid, StreamedDocument> files = documentStore.GetFiles(Attachments.UniqueUploadId);
                foreach (var file in files)
                {
                    if (!AttachmentHelper.IsAttachmentTypeValid(file.Value.sDocument))
                    {
                        documentStore.Remove(Attachments.UniqueUploadId, file.Key);
                        ProhibitedAttachmentRemoved = true;
                    }
                }
            }

            Dictionary<Guid, StreamedDocument> filesIntext = documentStore.GetFiles(UniqueUploadId);
            foreach (var fileIntext in filesIntext)
            {
                if (!AttachmentHelper.IsAttachmentTypeValid(fileIntext.Value.sDocument))
                {
                    documentStore.Remove(UniqueUploadId, fileIntext.Key);
                    Text = AttachmentHelper.RemoveIntextImageFromHtml(fileIntext.Key, Text);
                    ProhibitedAttachmentRemoved = true;
                }
            }
        }

        /// <summary>
        /// Sets an "RE: " subject with the ticket tag. To becomes the original sender as "Name
        /// &lt;email&gt;;" or "email;". The quoted original is appended to Text.
        /// </summary>
        protected void PrepareReply()
        {
            Subject = Message.GetSubject(Message.RemoveLeadingRefw(ReactAct.sAct), Ticket.sHdTicketMessageTag, "RE: ", 0);

            if (!string.IsNullOrEmpty(ReactAct.sActFromEmail))
            {
                List<EmailModel> emails = new List<EmailModel>();

                if (!string.IsNullOrEmpty(ReactAct.sActFrom))
                {
                    RecipientsTo = string.Format("{0} <{1}>;", ReactAct.sActFrom, ReactAct.sActFromEmail);
                    emails.Add(new EmailModel(ReactAct.sActFromEmail, ReactAct.sActFrom));
                }
                else
                {
                    RecipientsTo = string.Format("{0};", ReactAct.sActFromEmail);
                    emails.Add(new EmailModel(ReactAct.sActFromEmail, ReactAct.sActFrom));
                }

                // If RemoveSectionEmails drops the sender as a section address, To is cleared so
                // the section does not reply to itself.
                if (Message.RemoveSectionEmails(emails).Item1.Count() == 0)
                {
                    RecipientsTo = string.Empty;
                }
            }

            Text += tAct.ExtractBodyAndHead(tAct.RenderOriginalMessage(ReactAct, 1, _defaultHtmlEscapeFunc), out string msgHead);

            OriginalMsgHead = tAct.PrepareHtmlHead(msgHead);

            // HTML originals have their in-text images placed in the in-text upload.
            if (!string.IsNullOrEmpty(ReactAct.ActHtml))
            {
                Text = AttachmentHelper.InsertIntextImageTemporaryToHtml(Text, UniqueUploadId);
            }
        }

        public string RequesterLanguageAbbr { get; set; }

        public string RequesterLanguageName { get; set; }

        public string RequesterEmail { get; set; }

        public int RequesterId { get; set; }

        /// <summary>
        /// Checks model state and the shared-login name, sends the message, then maps the result.
        /// Known validation failures become model errors on the same view, and any other exception
        /// is also shown as a model error.
        /// </summary>
        public Microsoft.AspNetCore.Mvc.ActionResult ValidateAndExecute(Controller ctrl)
        {
            try
            {
                if (ctrl.ModelState.IsValid)
                {
                    //' kontrola povinnosti vyplňovat údaje v SGL (alespoň jedno musí být vyplněno)
                    if (PersonPrincipal.Current.IsShared)
                    {
                        // A shared login must supply a name and surname, otherwise the form is
                        // returned with an error.
                        if (!this.SharedPerson.Validate())
                        {
                            ctrl.ModelState.AddModelError("SharedPerson.name", Localization.EnterNameAndSurname);
                            return BasicReturn(ctrl);
                        }
                    }
                    
                    try
                    {
                        if (Ticket == null)
                            throw new TicketNotFoundException(liActHdTicketId);

                        if (Cost != null && Cost.Validate() == false)
                            throw new ValidationException(Localization.InvalidCostFormat);

                        Mimerex.API.Common.Model.Database.ActMark.ActMarkId? actMark = null;
                        if (Important)
                        {
                            actMark = Mimerex.API.Common.Model.Database.ActMark.ActMarkId.Important;
                        }
                        else if (RequestSolution)
                        {
                            actMark = Mimerex.API.Common.Model.Database.ActMark.ActMarkId.RequestSolution;
                        }

                        int nFromPersonId;
                        // A shared login sends as the person resolved from SharedPerson, and other
                        // users send as themselves.
                        if (PersonPrincipal.Current.IsShared)
                        {
                            nFromPersonId = SharedPerson.GetSharedPerson().iPersonId;
                        }
                        else
                        {
                            nFromPersonId = PersonPrincipal.CurrentPersonId;
                        }
                        // The body is prepared together with both upload keys, so ordinary
                        // attachments and in-text images go with the message.
                        var htmlTextModel = HtmlHelperExtensions.PrepareHtmlMessageForAPI(Text, Attachments.UniqueUploadId, UniqueUploadId);

                        var settings = new API.SD.Model.SendMessageSettingsModel()
                        {
                            Cost = Cost?.ToApiCostModel(),
                            RecipientsTo = RecipientsTo,
                            RecipientsCc = RecipientsCc,
                            WaitForReply = WaitForReply,
                            UserRead = UserRead,
                            ActMark = actMark
                        };

                        // Sending and the state change share one transaction, committed only after
                        // both succeed.
                        using (var scope = ConnectionScope.Get())
                        {
                            scope.BeginTransaction();
                            iActId = (API.SD.Message.Send(Ticket.iHdTicketId, Subject, nFromPersonId, htmlTextModel, settings)).iActId;
                            this.ChangeStateFromAct();
                            scope.CommitTransaction();
                        }
                    }
                    catch (RequiredFieldsException ex)
                    {
                        // Adds links to the ticket's deadline and edit pages before the error is
                        // reported on the exception's field.
                        ex.EditDeadline = UrlHelper.DefaultAction("Deadline", "Ticket", new { id = liActHdTicketId });
                        ex.EditUrl = UrlHelper.DefaultAction("Edit", "Ticket", new { id = liActHdTicketId });
                        ctrl.ModelState.AddModelError(ex.Field, ex.Message);
                        return BasicReturn(ctrl);
                    }                
                    catch (ValidationException vaex)
                    {
                        ctrl.ModelState.AddModelError(string.Empty, vaex.Message);
                        return BasicReturn(ctrl);
                    }

                    // After a successful send, results are chosen in this order: state window,
                    // drawer request (null), diary redirect, AJAX 204, ticket redirect.
                    if (OpenMoveToStateWindow)
                        return ctrl.RedirectToAction("ChangeTicketState", "Ticket", new { id = this.liActHdTicketId, state = this.SelectedStateId });

                    // A drawer request that was not opened from the diary gets a null result.
                    if (!OpenedFromDiary && ctrl.IsDrawerRequest)
                        return null;

                    if (OpenedFromDiary)
                    {
                        return ctrl.RedirectToAction("Index", "Act", ActDetailModel.GetActParameters(
                            actId: ActId, approvalItemId: null, ticketChangeId: null, relationId: null, slaAlertId: null, ticketNodeId: null, ticketTaskId: null, removed: false, completed: false,
                            ticketId: liActHdTicketId
                        ));
                    }
                    else
                    {
                        // AJAX callers get 204 No Content instead of a redirect.
                        if (IsAjaxRequest)
                            return new Microsoft.AspNetCore.Mvc.StatusCodeResult(204);
                        return ctrl.RedirectToAction("Index", "Ticket", new { id = liActHdTicketId });
                    }
                }
                else
                {
                    return BasicReturn(ctrl);
                }
            }
            catch (Exception ex)
            {
                // Any other exception, including one from the inner checks, is shown as a
                // form-level error.
                ctrl.ModelState.AddModelError(string.Empty, ex.Message);
                return BasicReturn(ctrl);
            }
        }

        private Microsoft.AspNetCore.Mvc.ActionResult BasicReturn(Controller ctrl)
        {
            // AJAX requests get the partial detail view, and others get the full view, both bound
            // to this model.
            if (IsAjaxRequest)
                return ctrl.PPartialView("_ActNewDetail", this);
            return ctrl.PView(this);
        }
    }
}
