/*
 * Builds the parts of service-desk notification e-mails and records sent mail against tickets.
 * Callers pass subject, text body and HTML body by reference through the Process* methods, which
 * replace bracketed variables and custom-column tokens with values from the repositories and the
 * custom-column service. The formatting helpers render the ticket summary table, quoted original
 * messages and the HTML frame; GetClearHtmlHead and GetHtmlEnd must wrap the content as a pair.
 * AddContentToEmail, SetAttachments and the recipient helpers then assemble a Rebex MailMessage,
 * SendEmail and its variants hand it to the mail queue, and SaveMailMessageNotificationToDb or
 * UpdateMailNotificationInDb store it as an act with its documents. Embedded pictures are stored
 * in HTML as [$cid:documentId$] tokens, rewritten to real cid: references on the way out and back
 * to tokens on the way in.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Resources;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.Global;
using Microsoft.Data.SqlClient;
using Rebex.Mail;
using MailMessage = Rebex.Mail.MailMessage;
using Rebex.Mime.Headers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Attachment = Mimerex.API.Common.Model.Attachment;

namespace Mimerex.API.SD.Service
{
    using TicketState = Mimerex.API.Common.Model.Database.TicketState;
    /// <summary>
    /// Holds no per-notification state: each public method reads what it needs from the injected
    /// repositories and services at call time, and results go back through return values, ref or
    /// out parameters.
    /// </summary>
    public class NotificationHelperService : ServiceBase, INotificationHelperService
    {
        /// <summary>
        /// Injected collaborators, assigned once in the constructor and never replaced; the methods
        /// below only read them.
        /// </summary>
        private readonly IActivationKeyService activationKeyService;
        private readonly ITicketRepository ticketRepository;
        private readonly ITicketService ticketService;
        private readonly IPersonRepository personRepository;
        private readonly IPropertyRepository propertyRepository;
        private readonly IDocumentRepository documentRepository;
        private readonly ICustomColumnsService customColumnsService;
        private readonly IMailQueueService mailQueueService;
        private readonly ISlaRepository slaRepository;
        private readonly IApprovalItemService approvalItemService;
        private readonly IActRepository actRepository;
        private readonly ILocalizationService localizationService;
        private readonly ISlaDeadlineRepository slaDeadlineRepository;
        private readonly IDbRepository dbRepository;
        private readonly IProfileValueService profileValueService;
        private readonly IPersonService personService;
        private readonly ITicketRequesterUrlService ticketRequesterUrlService;

        /// <summary>
        /// Maximum subject length enforced by CropSubject; it is static and not readonly, so
        /// assigning it changes the limit for every instance at once.
        /// </summary>
        internal static int SUBJECT_MAX_LENGHT = 150;

        /// <summary>
        /// Maps lower-cased "table.column" keys, built by CreateTicketFieldsMapping, to TicketField
        /// flags for GetTicketFields. The requester person column expands to four flags, so naming
        /// that one column selects the requester, account, e-mail and phone rows. Keys must stay
        /// lower-case because GetTicketFields lower-cases its input before the lookup.
        /// </summary>
        private static readonly Dictionary<string, TicketField> ticketFieldsMap = new Dictionary<string, TicketField>
        {
            { CreateTicketFieldsMapping("tHdTicket", "sHdTicketMessageTag"), TicketField.MessageTag },
            { CreateTicketFieldsMapping("tHdTicket", "sHdTicket"), TicketField.Name },
            { CreateTicketFieldsMapping("tHdTicket", "dHdTicketDeadline"), TicketField.Deadline },
            { CreateTicketFieldsMapping("tHdTicket", "liHdTicketSolverPersonId"), TicketField.Solver },
            { CreateTicketFieldsMapping("tHdTicket", "liHdTicketUserPersonId"), TicketField.User | TicketField.Account | TicketField.UserEmail | TicketField.UserPhone },
            { CreateTicketFieldsMapping("tHdTicket", "liHdTicketHdSectionId"), TicketField.Section },
            { CreateTicketFieldsMapping("tHdTicket", "liHdTicketSlaId"), TicketField.Sla },
            { CreateTicketFieldsMapping("tHdTicket", "Priority"), TicketField.Priority },
            { CreateTicketFieldsMapping("tHdTicket", "dHdTicket"), TicketField.Created },
            { CreateTicketFieldsMapping("tHdTicket", "sHdTicketDeviceCode"), TicketField.DeviceNumber }
        };

        /// <summary>
        /// Only stores the dependencies; nothing is looked up here, so no repository is touched
        /// until a method is called.
        /// </summary>
        public NotificationHelperService(ITicketRepository ticketRepository, IActivationKeyService activationKeyService, ITicketService ticketService,
            IPersonRepository personRepository, IPropertyRepository propertyRepository, IDocumentRepository documentRepository,
            ICustomColumnsService customColumnsService, IMailQueueService mailQueueService, ISlaRepository slaRepository,
            IApprovalItemService approvalItemService, IActRepository actRepository, ILocalizationService localizationService,
            ISlaDeadlineRepository slaDeadlineRepository, IDbRepository dbRepository, IProfileValueService profileValueService,
            IPersonService personService, ITicketRequesterUrlService ticketRequesterUrlService)
        {
            this.ticketRepository = ticketRepository;
            this.activationKeyService = activationKeyService;
            this.ticketService = ticketService;
            this.personRepository = personRepository;
            this.propertyRepository = propertyRepository;
            this.documentRepository = documentRepository;
            this.customColumnsService = customColumnsService;
            this.mailQueueService = mailQueueService;
            this.slaRepository = slaRepository;
            this.approvalItemService = approvalItemService;
            this.actRepository = actRepository;
            this.localizationService = localizationService;
            this.slaDeadlineRepository = slaDeadlineRepository;
            this.dbRepository = dbRepository;
            this.profileValueService = profileValueService;
            this.personService = personService;
            this.ticketRequesterUrlService = ticketRequesterUrlService;
        }

        /// <summary>
        /// Validates the address with System.Net.Mail.MailAddress and rebuilds it as a Rebex
        /// MailAddress from the parsed Address and DisplayName, so the address is normalised before
        /// it reaches the mail library. Returns null for null or empty input and when parsing
        /// throws FormatException or ArgumentException, so callers test for null instead of
        /// catching.
        /// </summary>
        public MailAddress TryMailAddress(string mailString, string mailStringDisplayName = null)
        {
            Log.Trace("{MailString} {MailStringDisplayName}", mailString, mailStringDisplayName);
            if (string.IsNullOrEmpty(mailString))
            {
                return null;
            }

            try
            {
                System.Net.Mail.MailAddress sysAdress;
                // Without a separate display name the string itself may carry one, as in "Name
                // <address>", and the parser extracts it into DisplayName.
                if (string.IsNullOrEmpty(mailStringDisplayName))
                {
                    sysAdress = new System.Net.Mail.MailAddress(mailString);
                }
                else
                {
                    sysAdress = new System.Net.Mail.MailAddress(mailString, mailStringDisplayName);
                }
                return new MailAddress(sysAdress.Address, sysAdress.DisplayName);
            }
            catch (FormatException)
            {
                return null;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }



        #region Features

        /// <summary>
        /// Builds the sentence telling the requester until when a resolved ticket can be reopened.
        /// The section setting is rounded to whole days by Convert.ToInt32, which rounds halves to
        /// even, so 2.5 becomes 2 and 3.5 becomes 4; a value outside the int range throws
        /// OverflowException.
        /// </summary>
        public string CreateReopenLimitLine(DateTime? ticketResolved, double? sectionUserReopenDays, string timeZone, IFormatProvider dateTimeFormat)
        {
            Log.Trace("{TicketResolved} {SectionUserReopenDays} {TimeZone}", ticketResolved, sectionUserReopenDays, timeZone);
            string date;
            int? days;

            if (sectionUserReopenDays.HasValue)
            {
                days = Convert.ToInt32(sectionUserReopenDays.Value);
            }
            else
            {
                days = null;
            }

            // Both values are required; a missing resolution time or missing setting yields an
            // empty string rather than a line.
            if (days.HasValue && ticketResolved.HasValue)
            {
                // 9999 days or more is treated as unlimited and gets the fixed no-limit text; zero
                // and negative values fall through to the empty result.
                if (days >= 9999)
                {
                    return Localization.ReopenNoLimitLine;
                }
                else if (days > 0)
                {
                    // The limit is the resolved time plus the days, e.g. resolved at 10:00 UTC
                    // with 7 days gives 10:00 UTC seven days later, which is then converted to
                    // timeZone and formatted with dateTimeFormat.
                    date = ticketResolved.Value.AddDays(days.Value).ConvertUtcDateToLocal(timeZone).ToStringWithTimeZone(timeZone, dateTimeFormat, false);
                    return string.Format(Localization.ReopenLimitLine, date);
                }
            }
            return "";
        }

        /// <summary>
        /// Loads the satisfied and unsatisfied PNGs embedded in this assembly as inline
        /// LinkedResources, each with a fresh GUID as its content id. Either element of the tuple
        /// is null when its resource is missing. ProcessFeedback refers to the images by cid: ids,
        /// so the caller passes these content ids as imgSatisfiedId and imgUnsatisfiedId and adds
        /// these resources to the message for the form's images to resolve.
        /// </summary>
        public (LinkedResource imgSatisfied, LinkedResource imgUnsatisfied) SatisfactionFeedbackHelper()
        {
            Log.Trace("");
            LinkedResource imgSatisfied = null;
            LinkedResource imgUnsatisfied = null;

            Assembly assembly = Assembly.GetExecutingAssembly();
            Stream imgSatisfiedStream = assembly.GetManifestResourceStream("Mimerex.API.Resources.img.Satisfied.png");
            if (imgSatisfiedStream != null)
            {
                // Rewinds the stream before handing it to LinkedResource so the content is read
                // from its first byte.
                imgSatisfiedStream.Position = 0;
                LinkedResource initiateImageSatisfied = new LinkedResource(imgSatisfiedStream, "image/png")
                {
                    ContentId = (MessageId)Guid.NewGuid().ToString()
                };
                imgSatisfied = initiateImageSatisfied;
            }
            Stream imgUnsatisfiedStream = assembly.GetManifestResourceStream("Mimerex.API.Resources.img.Unsatisfied.png");
            if (imgUnsatisfiedStream != null)
            {
                imgUnsatisfiedStream.Position = 0;
                LinkedResource initiateImageUnsatisfied = new LinkedResource(imgUnsatisfiedStream, "image/png")
                {
                    ContentId = (MessageId)Guid.NewGuid().ToString()
                };
                imgUnsatisfied = initiateImageUnsatisfied;
            }

            return (imgSatisfied, imgUnsatisfied);
        }

        #endregion





        #region Formatting Methods

        /// <summary>
        /// Renders the plain-text ticket summary: for every field in GetGroups whose flag is in
        /// fields and whose model value is neither null, DBNull nor an empty string, it writes
        /// "Label: value" on its own line. Values are read by reflection using the property name
        /// stored in each TicketTableFieldData, so those names must exist on NotificationModel, or
        /// GetProperty returns null and the read throws.
        /// </summary>
        public string GetTicketTable(NotificationModel model, TicketField fields, string timeZone, IFormatProvider dateTimeFormat, bool showTimeShift = false, string firstReaction = null)
        {
            Log.Trace("{GetTicketTable} {TimeZone}", GetTicketTable, timeZone);
            // No fields selected means no table at all, not even separator lines.
            if (fields == TicketField.None)
            {
                return string.Empty;
            }

            // Despite its name, first becomes true once any row has been written; it decides the
            // separator style and whether the closing line is needed.
            var first = false;

            var sb = new StringBuilder();
            foreach (var group in GetGroups())
            {
                var groupSuccess = false;
                foreach (var info in group)
                {
                    if ((info.Field & fields) == 0)
                    {
                        continue;
                    }

                    var value = model.GetType().GetProperty(info.DatabaseField).GetValue(model);
                    if (value == null || value == DBNull.Value)
                    {
                        continue;
                    }
                    var stringVal = value as string;
                    if (stringVal != null && stringVal == "")
                    {
                        continue;
                    }

                    // A group's separator is written with its first visible row, so a group whose
                    // fields are all empty or unselected leaves no trace. The first printed group
                    // gets a line of '=' above it and later ones a line of '-'; two visible groups
                    // give '=', rows, '-', rows, then the closing '='.
                    if (!groupSuccess)
                    {
                        if (!first)
                        {
                            sb.AppendLine("==============================================");
                        }
                        else
                        {
                            sb.AppendLine("----------------------------------------------");
                        }
                        groupSuccess = true;
                    }

                    // DateTime values are treated as UTC, converted to timeZone and formatted with
                    // dateTimeFormat; showTimeShift is passed through to the formatter.
                    if (value is DateTime)
                    {
                        value = ((DateTime)value).ConvertUtcDateToLocal(timeZone).ToStringWithTimeZone(timeZone, dateTimeFormat, showTimeShift);
                    }
                    sb.AppendFormat("{0}: {1}", info.Label, value);
                    sb.AppendLine();

                    // The first-reaction deadline, when supplied, is written right after the
                    // subject row, and only if that row itself was written.
                    if (!string.IsNullOrEmpty(firstReaction) && info.Field == TicketField.Name)
                    {
                        sb.AppendFormat("{0}: {1}", Localization.FirstReactionDeadline, firstReaction);
                        sb.AppendLine();
                    }

                    first = true;
                }
            }

            // Closes the table only when at least one row was written, so a model with nothing to
            // show yields an empty string.
            if (first)
            {
                sb.AppendLine("==============================================");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Formats a title as "title (tag)", e.g. "Printer broken (ABC1)"; a null tag still
        /// produces "title ()".
        /// </summary>
        private string GetTicketNameWithTag(string name, string tag)
        {
            return name + " (" + tag + ")";
        }

        /// <summary>
        /// HTML counterpart of GetTicketTable that returns only a table fragment; the caller
        /// supplies the document head and closing tags. The header row shows requester name,
        /// account and title with tag, followed by one row per selected non-empty field in
        /// GetGroups order and a final Details link. Model values and header text are HTML-encoded,
        /// while the labels come from the localization resources and are inserted as they are.
        /// </summary>
        public string GetHtmlTicketTable(NotificationModel model, TicketField fields, string timeZone, IFormatProvider dateTimeFormat, bool showTimeShift = false, string ticketDetailUrl = null)
        {
            Log.Trace("{GetHtmlTicketTable} {TimeZone}", GetHtmlTicketTable, timeZone);
            if (fields == TicketField.None)
            {
                return string.Empty;
            }
            //create standard <!DOCTYPE html><html><head> in caller method

            var strHtml = "<table class=\"ticket_table_body\"><tr><td colspan=\"2\" class=\"ticket_table_header\">";

            strHtml += "<span class=\"ticket_table_header_title_font\">" + WebUtility.HtmlEncode(model.UserName);
            if (!string.IsNullOrEmpty(model.UserAccount))
            {
                strHtml += ", " + WebUtility.HtmlEncode(model.UserAccount) + "</span>";
            }
            strHtml += "<br><span class =\"ticket_table_header_name_font\">" + WebUtility.HtmlEncode(GetTicketNameWithTag(model.TicketTitle, model.TicketMessageTag));

            strHtml += "</span></td></tr>";
            foreach (var group in GetGroups())
            {
                foreach (var info in group)
                {
                    if ((info.Field & fields) == 0)
                    {
                        continue;
                    }

                    // Uses the same reflection lookup and the same null, DBNull and empty-string
                    // skipping as the plain-text table, so both formats list the same rows for the
                    // same model and fields.
                    var value = model.GetType().GetProperty(info.DatabaseField).GetValue(model);
                    if (value == null || value == DBNull.Value)
                    {
                        continue;
                    }
                    var stringVal = value as string;
                    if (stringVal != null && stringVal == "")
                    {
                        continue;
                    }

                    if (value is DateTime)
                    {
                        value = ((DateTime)value).ConvertUtcDateToLocal(timeZone).ToStringWithTimeZone(timeZone, dateTimeFormat, showTimeShift);
                    }

                    strHtml += "<tr class=\"ticket_table_font\"><td width=\"22%\" class=\"ticket_table_cell\">";
                    strHtml += info.Label + ": </td><td>" + WebUtility.HtmlEncode(value.ToString()) + "</td></tr>";
                }
            }

            // Without an explicit URL the link points to the web application's ticket page, e.g.
            // WebAppUrl plus "/Ticket/42"; if WebAppUrl is empty as well, the anchor is written
            // with an empty href.
            if (string.IsNullOrEmpty(ticketDetailUrl))
            {
                ticketDetailUrl = propertyRepository.WebAppUrl.Value; //property "WebAppUrl"
                if (!string.IsNullOrEmpty(ticketDetailUrl))
                {
                    ticketDetailUrl = ticketDetailUrl + "/Ticket/" + model.TicketId;
                }
            }

            strHtml += "<tr class=\"ticket_table_font\"><td colspan=\"2\" align=\"right\"><a class=\"url_style\" href=\"" + ticketDetailUrl + "\" target=\"_blank\">" + Localization.Details +
                       "</a></td></tr>";

            strHtml += "</table>";
            return strHtml;
        }

        /// <summary>
        /// Defines the three row groups (ticket, requester, service) and their order for both
        /// ticket tables. Each entry links a TicketField flag, the NotificationModel property read
        /// by reflection and the localized label, so adding a row means adding an entry here with a
        /// property name that exists on the model.
        /// </summary>
        public static TicketTableFieldData[][] GetGroups()
        {
            return new[] {
                new[] {
                new TicketTableFieldData(TicketField.MessageTag, "TicketMessageTag", Localization.RequestNumber),
                new TicketTableFieldData(TicketField.Name, "TicketTitle", Localization.Subject),
                new TicketTableFieldData(TicketField.Deadline, "TicketDeadline", Localization.Deadline),
                new TicketTableFieldData(TicketField.SolverGroup, "SolverGroup", Localization.SolverGroup),
                new TicketTableFieldData(TicketField.Solver, "Solver", Localization.Solver),
            },
                new[] {
                new TicketTableFieldData(TicketField.User, "UserName", Localization.Requestor),
                new TicketTableFieldData(TicketField.Account, "UserAccount", Localization.Account),
                new TicketTableFieldData(TicketField.UserEmail, "UserEmail", Localization.Email),
                new TicketTableFieldData(TicketField.UserPhone, "UserPhone", Localization.Phone),
                new TicketTableFieldData(TicketField.UserMobile, "UserMobile", Localization.Mobile),
            },
                new[] {
                new TicketTableFieldData(TicketField.Section, "TicketService", Localization.Service),
                new TicketTableFieldData(TicketField.Sla, "TicketSla", Localization.SLA),
                new TicketTableFieldData(TicketField.Priority, "PriorityName", Localization.Priority),
                new TicketTableFieldData(TicketField.Created, "TickedCreated", Localization.Created),
                new TicketTableFieldData(TicketField.DeviceNumber, "DeviceCode", Localization.DeviceNumber),
            }
            };
        }

        /// <summary>
        /// Builds the plain-text quote header and body of an earlier act for replies and forwards.
        /// Missing sender, recipient and cc parts become empty strings so the format placeholders
        /// never receive null, and each part carries its own leading line break or trailing space,
        /// so an absent part leaves no stray label or spacing.
        /// </summary>
        public string GetOriginalMessage(tAct act, string timeZone, IFormatProvider dateTimeFormat, bool fillFromEmail = true, bool fillTimeShift = true, string attachmentList = "")
        {
            Log.Trace("{GetOriginalMessage} {TimeZone} {FillFromEmail}", GetOriginalMessage, timeZone, fillFromEmail);
            // Sent time is null when the act has no date, and string.Format renders a null
            // argument as an empty string.
            var sent = act.dAct.HasValue ? act.dAct.Value.ConvertUtcDateToLocal(timeZone).ToStringWithTimeZone(timeZone, dateTimeFormat, fillTimeShift) : null;
            string from = act.sActFrom ?? "",
                fromEmail = act.sActFromEmail ?? "",
                to = act.sActTo ?? "",
                toEmail = act.sActToEmail ?? "",
                subject = act.sAct,
                cc = act.sActCc ?? "";

            // The trailing space after the name separates it from the bracketed address, e.g.
            // "Help Desk " followed by "<address>". With fillFromEmail false the sender address is
            // dropped entirely.
            if (from.Length > 0) from += " ";
            if (fromEmail.Length > 0) fromEmail = fillFromEmail ? "<" + fromEmail + ">" : "";
            if (to.Length > 0) to += " ";
            string toAndToEmail = String.Empty;

            if (toEmail.Length > 0) toEmail = "<" + toEmail + ">";
            // The To line, with its leading line break and label, is only produced when a name or
            // address exists; cc and the attachment list follow the same pattern, so the format
            // string can place them directly after the previous part.
            if ((to + toEmail).Length > 0) toAndToEmail = "\r\n" + Localization.To + ": " + to + toEmail;
            if (cc.Length > 0) cc = "\r\n" + Localization.Cc + ": " + cc;
            if (!String.IsNullOrEmpty(attachmentList)) attachmentList = "\r\n" + Localization.Attachments + ": " + attachmentList;

            // Two resource formats exist because the attachment line needs an extra placeholder;
            // the arguments are positional, so their order must match the chosen resource string.
            if (!String.IsNullOrEmpty(attachmentList))
            {
                return string.Format(Localization.BrOriginalMessageBrFromColonParamParamBrSentColonParamBrToColonParamParamBrSubjectColonParamAttachmentsColonParamBrBrParamBrBr1,
                    from, fromEmail, sent, toAndToEmail, cc, subject, attachmentList, act.mActNotice);
            }
            else
            {
                return string.Format(Localization.BrOriginalMessageBrFromColonParamParamBrSentColonParamBrToColonParamParamBrSubjectColonParamBrBrParamBrBr,
                    from, fromEmail, sent, toAndToEmail, cc, subject, act.mActNotice);
            }
        }

        /// <summary>
        /// HTML version of GetOriginalMessage: prepares the same from and to parts and delegates
        /// the layout to the private overload. The body prefers the act's HTML, reduced to its body
        /// content by GetHtmlContent, and falls back to the plain notice.
        /// </summary>
        public string GetOriginalMessageHtml(tAct act, string timeZone, IFormatProvider dateTimeFormat, bool fillFromEmail = true, bool fillTimeShift = true, string attachmentList = "")
        {
            Log.Trace("{TimeZone} {FillFromEmail} {FillTimeShift} {AttachmentList}", timeZone, fillFromEmail, fillTimeShift, attachmentList);
            var from = act.sActFrom ?? "";
            var fromEmail = act.sActFromEmail ?? "";
            var to = act.sActTo ?? "";
            var toEmail = act.sActToEmail ?? "";
            var subject = act.sAct;
            var cc = act.sActCc ?? "";

            var body = GetHtmlContent(act.ActHtml);
            // HTML bodies carry their own markup, so their raw line breaks become spaces; when the
            // plain notice is used instead (set below), line breaks become <br> to keep its
            // layout.
            var newLineReplacement = " ";

            if (from.Length > 0)
            {
                from = from + " ";
            }

            if (fromEmail.Length > 0)
            {
                fromEmail = fillFromEmail ?
                    "<" + fromEmail + ">" :
                    ""; // another design specification
            }

            if (to.Length > 0)
            {
                to = to + " ";
            }

            if (toEmail.Length > 0)
            {
                toEmail = "<" + toEmail + ">";
            }

            if (string.IsNullOrEmpty(body))
            {
                body = act.mActNotice ?? "";
                newLineReplacement = "<br>";
            }

            return GetOriginalMessageHtml(from, fromEmail, act.dAct, to, toEmail, cc, subject, body, newLineReplacement, timeZone, dateTimeFormat, fillTimeShift, attachmentList);
        }

        /// <summary>
        /// Writes the quoted header block (From, Sent, optional To and Cc, Subject, optional
        /// Attachments) followed by the body inside a msgbodyform div. Header values go through
        /// GetHtmlFriendly, which turns null into an empty string; the attachment list and body are
        /// inserted without encoding, so callers must pass them as ready HTML.
        /// </summary>
        private string GetOriginalMessageHtml(string from, string fromEmail, DateTime? sent, string to, string toEmail, string cc, string subject, string body,
            string newLineReplacement, string timeZone, IFormatProvider dateTimeFormat, bool fillTimeShift = true, string attachmentList = "")
        {
            var sentString = sent.HasValue ? sent.Value.ConvertUtcDateToLocal(timeZone).ToStringWithTimeZone(timeZone, dateTimeFormat, fillTimeShift) : null;
            string sOriginalText = "<hr noshade class=\"quoted_message_line\">";
            sOriginalText += "<span class=\"quoted_header_font\">";
            sOriginalText = sOriginalText + "<b>" + GetHtmlFriendly(Localization.From) + ": </b>" + GetHtmlFriendly(from) + GetHtmlFriendly(fromEmail) + "<br>";
            sOriginalText = sOriginalText + "<b>" + GetHtmlFriendly(Localization.Sent) + ": </b>" + GetHtmlFriendly(sentString) + "<br>";
            if (to.Length > 0)
            {
                sOriginalText = sOriginalText + "<b>" + GetHtmlFriendly(Localization.To) + ": </b>" + GetHtmlFriendly(to) + GetHtmlFriendly(toEmail) + "<br>";
            }
            if (cc.Length > 0)
            {
                sOriginalText = sOriginalText + "<b>" + GetHtmlFriendly(Localization.Cc) + ": </b>" + GetHtmlFriendly(cc) + "<br>";
            }

            sOriginalText = sOriginalText + "<b>" + GetHtmlFriendly(Localization.SubjectMail) + ": </b>" + GetHtmlFriendly(subject) + "<br>";
            if (!String.IsNullOrEmpty(attachmentList))
            {
                sOriginalText = sOriginalText + "<b>" + GetHtmlFriendly(Localization.Attachments) + ": </b>" + attachmentList + "<br>";
            }
            sOriginalText += "</span><br><br>";

            // Normalises line endings in two steps: a\nb\r\nc becomes a\r\nb\r\r\nc and then
            // a\r\nb\r\nc, so every break is CRLF before Environment.NewLine is replaced with
            // newLineReplacement.
            body = body.Replace("\n", "\r\n");
            body = body.Replace("\r\r\n", "\r\n");

            sOriginalText += "<div class=\"msgbodyform\">" + body.Replace(Environment.NewLine, newLineReplacement) + "</div>";
            return sOriginalText;
        }

        //GetHtmlFriendly not replacing newlines (not used where it is called)
        public string GetHtmlFriendly(string s)
        {
            Log.Trace("{S}", s);
            return GetHtmlFriendly(s, false);
        }

        /// <summary>
        /// HTML-encodes s and, when replaceNewLine is set, turns line breaks into &lt;br /&gt;.
        /// Environment.NewLine is replaced before a single '\n', so where the newline is CRLF a
        /// pair yields one &lt;br /&gt; instead of a leftover '\r' plus a break. Null or empty
        /// input returns an empty string, never null.
        /// </summary>
        public string GetHtmlFriendly(string s, bool replaceNewLine)
        {
            Log.Trace("{S} {ReplaceNewLine}", s, replaceNewLine);
            string result = "";

            if (string.IsNullOrEmpty(s))
                return result;

            result = HttpUtility.HtmlEncode(s);
            if (replaceNewLine)
                result = result.Replace(Environment.NewLine, "<br />").Replace("\n", "<br />");

            return result;
        }

        /// <summary>
        /// Closes the td, tr, table, body and html elements opened by GetClearHtmlHead, so the two
        /// must always be used as a pair around the notification content.
        /// </summary>
        public string GetHtmlEnd()
        {
            Log.Trace("");
            return "<br><br></td></tr></table></body></html>";
        }

        /// <summary>
        /// Reduces a full HTML document to its body content. Text with neither &lt;body nor
        /// &lt;/body&gt; is returned unchanged, a missing &lt;/body&gt; means the content runs to
        /// the end, and null or empty input returns null. The tag search ignores case.
        /// </summary>
        public string GetHtmlContent(string htmlMsg)
        {
            Log.Trace("{HtmlMsg}", htmlMsg);
            string htmlBody = null;

            if (!(string.IsNullOrEmpty(htmlMsg)))
            {
                var htmlBodyStart = htmlMsg.IndexOf("<body", StringComparison.CurrentCultureIgnoreCase);
                var htmlBodyEnd = htmlMsg.IndexOf("</body>", StringComparison.CurrentCultureIgnoreCase);

                if (htmlBodyStart == -1 && htmlBodyEnd == -1)
                {
                    htmlBody = htmlMsg;
                }
                else
                {
                    if (htmlBodyEnd == -1)
                    {
                        htmlBodyEnd = htmlMsg.Length;
                    }

                    htmlBody = htmlMsg;

                    // If the body tag has attributes, they are kept by turning the tag into a
                    // span: "<body style=x>Hi</body>" becomes "<span style=x>Hi</span>". In a bare
                    // "<body>Hi</body>" the '>' follows "<body" directly, so only the trimmed
                    // inner "Hi" is returned.
                    int tagCloseIndex = htmlBody.IndexOf('>', htmlBodyStart);
                    if (tagCloseIndex > htmlBodyStart + ("<body".Length))
                    {
                        htmlBody = "<span " + htmlBody.Substring(htmlBodyStart + ("<body".Length), htmlBodyEnd - (htmlBodyStart + ("<body".Length))).Trim() + "</span>";
                    }
                    else
                    {
                        htmlBody = htmlBody.Substring(tagCloseIndex + 1, htmlBodyEnd - tagCloseIndex - 1).Trim();
                    }
                }
            }

            return htmlBody;
        }

        /// <summary>
        /// Lists the file names of the act's documents, comma separated: "a.pdf, b.png, " is
        /// trimmed to "a.pdf, b.png". An act without documents gives an empty string.
        /// </summary>
        public string GetAttachmentNames(int actId)
        {
            Log.Trace("{ActId}", actId);
            string strDocuments = "";

            foreach (var doc in documentRepository.GetByAct(actId))
            {
                strDocuments = strDocuments + doc.sDocument + ", ";
            }

            return strDocuments.TrimEnd().TrimEnd(',');
        }

        /// <summary>
        /// Opens the notification document: embeds the style sheet from GetHtmlStyles and starts
        /// the fixed 600px layout table cell that GetHtmlEnd closes.
        /// </summary>
        public string GetClearHtmlHead()
        {
            Log.Trace("");
            string head = "<!DOCTYPE html><html><head><style>";

            head += GetHtmlStyles();

            head += "</style></head><body><table class=\"notification_border\"><tr width=\"600px\" style=\"width:600px\"><td width=\"600px\" style=\"width:600px\" class=\"base_font\">";

            return head;
        }

        /// <summary>
        /// Combines the configured HTMLHeader property with fixed rules for message bodies,
        /// Office-style paragraphs and editor classes. The property value has "};." collapsed to
        /// "}." and CRLF removed so it joins the appended rules as one line of CSS.
        /// </summary>
        public string GetHtmlStyles()
        {
            return
                propertyRepository.HTMLHeader.Value.Replace("};.", "}.").Replace("\r\n", "")
                   + ".msgbodyform p{margin: 0px; padding: 0px;}"
                   + "p.MsoNormal, li.MsoNormal, div.MsoNormal "
                   + "{margin:0cm; margin-bottom:.0001pt; font-size:11.0pt; font-family:'Aptos','Calibri',sans-serif; mso-fareast-language:EN-US;}"
                   + "p.MsoListParagraph, li.MsoListParagraph, div.MsoListParagraph"
                   + "{mso-style-priority:34; margin-top:0cm; margin-right:0cm; margin-bottom:0cm; margin-left:36.0pt; margin-bottom:.0001pt; font-size:11.0pt; font-family:'Aptos','Calibri',sans-serif; mso-fareast-language:EN-US;}"
                   + "label.cke-label{font-family: 'Aptos','Segoe UI'; color: #50504f; font-size: 12px;}"
                   + "p.cke-paragraph{font-family: 'Aptos','Calibri'; font-size: 12px;}"
                   + "h1.cke-h1{font-family: 'Aptos','Segoe UI'; font-size: 22px;}"
                   + "h2.cke-h2 {font-family: 'Aptos','Segoe UI'; font-size: 18px;}"
                   + "h3.cke-h3 {font-family: 'Aptos','Segoe UI'; font-size: 16px; font-weight: bold;}"
                   + "h4.cke-section-heading{font-family: 'Aptos','Segoe UI'; color: #337ab7; font-size: 14px;}";
        }


        #endregion

        #region Template Processing

        /// <summary>
        /// Fills the feedback placeholders in both bodies. The URL placeholder becomes the bare URL
        /// in text and an anchor in HTML; the general-form placeholder is removed from text and, in
        /// HTML, replaced by a two-choice form whose images use the supplied content ids. Both
        /// placeholders are always removed, even when no URL is available, so no raw token reaches
        /// the recipient.
        /// </summary>
        public void ProcessFeedback(int ticketId, ref string body, ref string htmlBody, out bool addFeedbackFormImages, string imgSatisfiedId, string imgUnsatisfiedId)
        {
            Log.Trace("{TicketId} {Body} {HtmlBody} {ImgSatisfiedId} {ImgUnsatisfiedId}", ticketId, body, htmlBody, imgSatisfiedId, imgUnsatisfiedId);
            addFeedbackFormImages = false;
            var linkUrl = "";
            var feedbackLink = "";
            var feedbackForm = "";

            StringBuilder sbHtml = new StringBuilder(htmlBody);
            StringBuilder sbText = new StringBuilder(body);

            // The feedback URL is only fetched when the activation key service reports module 2290
            // as activated; otherwise linkUrl stays empty and both placeholders turn into empty
            // strings.
            if (activationKeyService.IsModuleActivated(2290))
            {
                linkUrl = this.ticketService.GetFeedbackUrl(ticketId);
                if (!String.IsNullOrEmpty(linkUrl))
                {
                    feedbackLink = $"<a href=\"{linkUrl}\">{linkUrl}</a>";
                    // The form is only built when both image content ids are given, because its
                    // cells reference them as cid: images; each choice links to the feedback URL
                    // with FeedbackGeneral=satisfied or unsatisfied appended after an '&'.
                    if (!string.IsNullOrEmpty(imgSatisfiedId) && !string.IsNullOrEmpty(imgUnsatisfiedId))
                    {
                        var form = new StringBuilder();
                        form.Append($"<p class=\"base_font\" style=\"margin-bottom:4px;\">{Localization.FeedbackSatisfied}</p>");
                        form.Append($"<table style=\"margin-bottom:10px;\"><tr>" +
                            $"<td class=\"img_satisfied\" style=\"text-align:center;padding:0px 12px 6px 12px;margin-right:14px;\">" +
                            $"<a style=\"text-decoration:none;color:#0868a3;\" href=\"{linkUrl}{"&FeedbackGeneral=satisfied"}\">" +
                            $"<img src='cid:{imgSatisfiedId}' alt=\"{Localization.FeedbackValue1}\"/><br>{Localization.FeedbackValue1}</a></td>");
                        form.Append($"<td class=\"img_satisfied\" style=\"text-align:center;padding:0px 12px 6px 12px;\"><a style=\"text-decoration:none;color:#0868a3;\"" +
                            $" href=\"{linkUrl}{"&FeedbackGeneral=unsatisfied"}\">" +
                            $"<img src='cid:{imgUnsatisfiedId}' alt=\"{Localization.FeedbackValue2}\"/><br>{Localization.FeedbackValue2}</a></td></tr></table>");

                        feedbackForm = form.ToString();
                    }
                }
            }

            sbText.Replace(TicketTableColumn.FeedbackUrl.Wrap(), linkUrl);
            sbHtml.Replace(TicketTableColumn.FeedbackUrl.Wrap(), feedbackLink);

            // The out flag tells the caller to attach the two images only when the form is
            // actually inserted, that is when the original HTML had the placeholder and a form was
            // built.
            if (htmlBody.Contains(TicketTableColumn.FeedbackGeneralForm.Wrap()) && !string.IsNullOrEmpty(feedbackForm))
            {
                addFeedbackFormImages = true;
            }

            sbText.Replace(TicketTableColumn.FeedbackGeneralForm.Wrap(), string.Empty);
            sbHtml.Replace(TicketTableColumn.FeedbackGeneralForm.Wrap(), feedbackForm);

            body = sbText.ToString();
            htmlBody = sbHtml.ToString();
        }

        /// <summary>
        /// Replaces each dictionary key, turned into its placeholder form by the Wrap extension,
        /// with the value's ToString(). Every occurrence of each key is replaced; a null value
        /// throws when ToString is called, so the repositories must supply non-null values.
        /// </summary>
        private string ReplaceVariablesByModel(string input, IDictionary<string, object> model)
        {
            foreach (var property in model)
            {
                var key = property.Key;
                var replacement = string.Format("{0}", key.Wrap());
                var replaceWith = property.Value.ToString();

                input = input.Replace(replacement, replaceWith);
            }

            return input;
        }

        private string GetCustomValue(string table, int id, string columnName, CultureInfo locale, string timezone)
        {
            if (id < 1)
            {
                return "";
            }

            var customValue = customColumnsService.GetValueForEntity(table, columnName, id, locale, timezone, null).Value;

            var result = customValue.ToString();
            if (string.IsNullOrEmpty(result))
                result = "-";

            result = WebUtility.HtmlEncode(result);

            // Runs after encoding, so the href carries the encoded text; the closing \b ends the
            // match at the last word character, leaving trailing punctuation such as a final
            // period outside the link.
            Regex rx = new Regex(
                        @"\b((?:https?://|www\.)\S+)\b",
                        RegexOptions.Compiled | RegexOptions.IgnoreCase);
            result = rx.Replace(result, "<a href=\"$1\" target=\"_blank\">$1</a>");

            return result;
        }

        /// <summary>
        /// Replaces requester variables in subject, text body and HTML body, then the requester's
        /// custom-column tokens. The repository query runs only if at least one of the three
        /// strings contains the requester prefix; otherwise all three are left untouched and the
        /// custom-column step is skipped as well.
        /// </summary>
        public void ProcessTicketRequesterVariables(int ticketId, ref string subject, ref string body, ref string htmlBody, int requesterId, CultureInfo locale, string timezone)
        {
            Log.Trace("{TicketId} {Subject} {Body} {HtmlBody} {RequesterId} {Timezone}", ticketId, subject, body, htmlBody, requesterId, timezone);

            if (!subject.Contains(NotificationVariables.PrefixTicketRequester) //early abort if no ticket requester variable present
                && !body.Contains(NotificationVariables.PrefixTicketRequester)
                && !htmlBody.Contains(NotificationVariables.PrefixTicketRequester))
            {
                return;
            }

            // A null dictionary skips the plain variables but still lets the custom-column tokens
            // be resolved.
            var valuesDict = ticketRepository.GetRequesterNotificationVariables(ticketId);

            if (valuesDict != null)
            {
                body = ReplaceVariablesByModel(body, valuesDict);
                htmlBody = ReplaceVariablesByModel(htmlBody, valuesDict);
                subject = ReplaceVariablesByModel(subject, valuesDict);
            }

            ProcessTicketRequesterCustomColumnVariables(ref subject, ref body, ref htmlBody, requesterId, locale, timezone);
        }

        /// <summary>
        /// Resolves [$TicketRequester.tPersonCust.&lt;column&gt;$] from the requester's person
        /// record and [$TicketRequesterAccount.tAccountCust.&lt;column&gt;$] from the requester's
        /// account. Group 1 of each match is the whole token and group 2 the column name; the lazy
        /// (.*?) keeps two tokens on one line apart. Tokens are searched in body and subject only,
        /// and each one found in body is replaced in htmlBody as well.
        /// </summary>
        public void ProcessTicketRequesterCustomColumnVariables(ref string subject, ref string body, ref string htmlBody, int requesterId, CultureInfo locale, string timezone)
        {
            Log.Trace("{Subject} {Body} {HtmlBody} {RequesterId} {Timezone}", subject, body, htmlBody, requesterId, timezone);
            Regex rxTicketRequesterCust = new Regex("(\\[\\$TicketRequester\\.tPersonCust\\.(.*?)\\$\\])");
            MatchCollection matchesTicketRequesterCust = rxTicketRequesterCust.Matches(body);
            MatchCollection matchesTicketRequesterCustSubject = rxTicketRequesterCust.Matches(subject);

            // Repeated tokens are all replaced on the first pass because string.Replace
            // substitutes every occurrence; later matches of the same token find nothing left to
            // replace.
            if (matchesTicketRequesterCust.Count > 0 || matchesTicketRequesterCustSubject.Count > 0) //logic performance optimisation
            {
                foreach (Match regexResult in matchesTicketRequesterCust)
                {
                    string value = GetCustomValue("tPersonCust", requesterId, regexResult.Groups[2].Value, locale, timezone);
                    body = body.Replace(regexResult.Groups[1].Value, value);
                    htmlBody = htmlBody.Replace(regexResult.Groups[1].Value, value);
                }
                foreach (Match regexResult in matchesTicketRequesterCustSubject)
                {
                    string value = GetCustomValue("tPersonCust", requesterId, regexResult.Groups[2].Value, locale, timezone);
                    subject = subject.Replace(regexResult.Groups[1].Value, value);
                }
            }

            Regex rxTicketRequesterAccountCust = new Regex("(\\[\\$TicketRequesterAccount\\.tAccountCust\\.(.*?)\\$\\])");
            matchesTicketRequesterCust = rxTicketRequesterAccountCust.Matches(body);
            matchesTicketRequesterCustSubject = rxTicketRequesterAccountCust.Matches(subject);

            // The person is only loaded when account tokens exist; a missing person or account
            // yields id 0, which GetCustomValue turns into an empty string.
            if (matchesTicketRequesterCust.Count > 0 || matchesTicketRequesterCustSubject.Count > 0) //logic performance optimisation
            {
                var requester = personRepository.GetById(requesterId);
                var requesterAccId = requester?.liAccountId;

                foreach (Match regexResult in matchesTicketRequesterCust)
                {
                    string value = GetCustomValue("tAccountCust", requesterAccId ?? 0, regexResult.Groups[2].Value, locale, timezone);
                    body = body.Replace(regexResult.Groups[1].Value, value);
                    htmlBody = htmlBody.Replace(regexResult.Groups[1].Value, value);
                }
                foreach (Match regexResult in matchesTicketRequesterCustSubject)
                {
                    string value = GetCustomValue("tAccountCust", requesterAccId ?? 0, regexResult.Groups[2].Value, locale, timezone);
                    subject = subject.Replace(regexResult.Groups[1].Value, value);
                }
            }
        }

        /// <summary>
        /// Same flow as the requester variant, driven by the requested-for prefix and the
        /// repository's requested-for values, with requestedForPersonId used for the custom
        /// columns.
        /// </summary>
        public void ProcessTicketRequestedForVariables(int ticketId, ref string subject, ref string body, ref string htmlBody, int requestedForPersonId, CultureInfo locale, string timezone)
        {
            Log.Trace("{TicketId} {Subject} {Body} {HtmlBody}", ticketId, subject, body, htmlBody);

            if (!subject.Contains(NotificationVariables.PrefixTicketRequestedFor) //early abort if no ticket Requested For variable present
                && !body.Contains(NotificationVariables.PrefixTicketRequestedFor)
                && !htmlBody.Contains(NotificationVariables.PrefixTicketRequestedFor))
            {
                return;
            }

            var valuesDict = ticketRepository.GetRequestedForNotificationVariables(ticketId);

            if (valuesDict != null)
            {
                body = ReplaceVariablesByModel(body, valuesDict);
                htmlBody = ReplaceVariablesByModel(htmlBody, valuesDict);
                subject = ReplaceVariablesByModel(subject, valuesDict);
            }

            ProcessTicketRequestedForCustomColumnVariables(ref subject, ref body, ref htmlBody, requestedForPersonId, locale, timezone);
        }

        /// <summary>
        /// Mirrors the requester custom-column handling for
        /// [$TicketRequestedFor.tPersonCust.&lt;column&gt;$] and
        /// [$TicketRequestedForAccount.tAccountCust.&lt;column&gt;$], resolved against
        /// requestedForPersonId and that person's account.
        /// </summary>
        public void ProcessTicketRequestedForCustomColumnVariables(ref string subject, ref string body, ref string htmlBody, int requestedForPersonId, CultureInfo locale, string timezone)
        {
            Log.Trace("{Subject} {Body} {HtmlBody}", subject, body, htmlBody);
            Regex rxTicketRequesterCust = new Regex("(\\[\\$TicketRequestedFor\\.tPersonCust\\.(.*?)\\$\\])");
            MatchCollection matchesTicketRequesterCust = rxTicketRequesterCust.Matches(body);
            MatchCollection matchesTicketRequesterCustSubject = rxTicketRequesterCust.Matches(subject);

            if (matchesTicketRequesterCust.Count > 0 || matchesTicketRequesterCustSubject.Count > 0) //logic performance optimisation
            {
                foreach (Match regexResult in matchesTicketRequesterCust)
                {
                    string value = GetCustomValue("tPersonCust", requestedForPersonId, regexResult.Groups[2].Value, locale, timezone);
                    body = body.Replace(regexResult.Groups[1].Value, value);
                    htmlBody = htmlBody.Replace(regexResult.Groups[1].Value, value);
                }
                foreach (Match regexResult in matchesTicketRequesterCustSubject)
                {
                    string value = GetCustomValue("tPersonCust", requestedForPersonId, regexResult.Groups[2].Value, locale, timezone);
                    subject = subject.Replace(regexResult.Groups[1].Value, value);
                }
            }

            Regex rxTicketRequesterAccountCust = new Regex("(\\[\\$TicketRequestedForAccount\\.tAccountCust\\.(.*?)\\$\\])");
            matchesTicketRequesterCust = rxTicketRequesterAccountCust.Matches(body);
            matchesTicketRequesterCustSubject = rxTicketRequesterAccountCust.Matches(subject);

            if (matchesTicketRequesterCust.Count > 0 || matchesTicketRequesterCustSubject.Count > 0) //logic performance optimisation
            {
                var requestedFor = personRepository.GetById(requestedForPersonId);
                var requestedForAccId = requestedFor?.liAccountId;

                foreach (Match regexResult in matchesTicketRequesterCust)
                {
                    string value = GetCustomValue("tAccountCust", requestedForAccId ?? 0, regexResult.Groups[2].Value, locale, timezone);
                    body = body.Replace(regexResult.Groups[1].Value, value);
                    htmlBody = htmlBody.Replace(regexResult.Groups[1].Value, value);
                }
                foreach (Match regexResult in matchesTicketRequesterCustSubject)
                {
                    string value = GetCustomValue("tAccountCust", requestedForAccId ?? 0, regexResult.Groups[2].Value, locale, timezone);
                    subject = subject.Replace(regexResult.Groups[1].Value, value);
                }
            }
        }

        /// <summary>
        /// Same flow for solver variables; a ticket without a solver passes 0 to the custom-column
        /// step, so its tokens become empty strings.
        /// </summary>
        public void ProcessTicketSolverVariables(int ticketId, ref string subject, ref string body, ref string htmlBody, int? solverId, CultureInfo locale, string timezone)
        {
            Log.Trace("{TicketId} {Subject} {Body} {HtmlBody} {SolverId} {Timezone}", ticketId, subject, body, htmlBody, solverId, timezone);

            if (!subject.Contains(NotificationVariables.PrefixTicketSolver) //early abort if no [TicketSolver.TicketName] variable present
                && !body.Contains(NotificationVariables.PrefixTicketSolver)
                && !htmlBody.Contains(NotificationVariables.PrefixTicketSolver))
            {
                return;
            }

            var valuesDict = ticketRepository.GetSolverNotificationVariables(ticketId);

            if (valuesDict != null)
            {
                body = ReplaceVariablesByModel(body, valuesDict);
                htmlBody = ReplaceVariablesByModel(htmlBody, valuesDict);
                subject = ReplaceVariablesByModel(subject, valuesDict);
            }

            ProcessTicketSolverCustomColumnVariables(ref subject, ref body, ref htmlBody, solverId ?? 0, locale, timezone);
        }

        /// <summary>
        /// Solver counterpart of the custom-column handling:
        /// [$TicketSolver.tPersonCust.&lt;column&gt;$] uses solverId and
        /// [$TicketSolverAccount.tAccountCust.&lt;column&gt;$] the solver's account.
        /// </summary>
        private void ProcessTicketSolverCustomColumnVariables(ref string subject, ref string body, ref string htmlBody, int solverId, CultureInfo locale, string timezone)
        {
            Regex rxTicketRequesterCust = new Regex("(\\[\\$TicketSolver\\.tPersonCust\\.(.*?)\\$\\])");
            MatchCollection matchesTicketRequesterCust = rxTicketRequesterCust.Matches(body);
            MatchCollection matchesTicketRequesterCustSubject = rxTicketRequesterCust.Matches(subject);

            if (matchesTicketRequesterCust.Count > 0 || matchesTicketRequesterCustSubject.Count > 0) //logic performance optimisation
            {
                foreach (Match regexResult in matchesTicketRequesterCust)
                {
                    string value = GetCustomValue("tPersonCust", solverId, regexResult.Groups[2].Value, locale, timezone);
                    body = body.Replace(regexResult.Groups[1].Value, value);
                    htmlBody = htmlBody.Replace(regexResult.Groups[1].Value, value);
                }
                foreach (Match regexResult in matchesTicketRequesterCustSubject)
                {
                    string value = GetCustomValue("tPersonCust", solverId, regexResult.Groups[2].Value, locale, timezone);
                    subject = subject.Replace(regexResult.Groups[1].Value, value);
                }
            }

            Regex rxTicketRequesterAccountCust = new Regex("(\\[\\$TicketSolverAccount\\.tAccountCust\\.(.*?)\\$\\])");
            matchesTicketRequesterCust = rxTicketRequesterAccountCust.Matches(body);
            matchesTicketRequesterCustSubject = rxTicketRequesterAccountCust.Matches(subject);

            if (matchesTicketRequesterCust.Count > 0 || matchesTicketRequesterCustSubject.Count > 0) //logic performance optimisation
            {
                var solver = personRepository.GetById(solverId);
                var solverAccId = solver?.liAccountId;

                foreach (Match regexResult in matchesTicketRequesterCust)
                {
                    string value = GetCustomValue("tAccountCust", solverAccId ?? 0, regexResult.Groups[2].Value, locale, timezone);
                    body = body.Replace(regexResult.Groups[1].Value, value);
                    htmlBody = htmlBody.Replace(regexResult.Groups[1].Value, value);
                }
                foreach (Match regexResult in matchesTicketRequesterCustSubject)
                {
                    string value = GetCustomValue("tAccountCust", solverAccId ?? 0, regexResult.Groups[2].Value, locale, timezone);
                    subject = subject.Replace(regexResult.Groups[1].Value, value);
                }
            }
        }

        /// <summary>
        /// Resolves [$TicketService.tHdSectionCust.&lt;column&gt;$] tokens against sectionId
        /// without any prefix check. Matches in body are replaced in both bodies, and subject is
        /// scanned separately afterwards; tokens present only in htmlBody are not looked for.
        /// </summary>
        public void ProcessTicketServiceCustomColumnVariables(int sectionId, ref string subject, ref string body, ref string htmlBody, CultureInfo locale, string timezone)
        {
            Log.Trace("{SectionId} {Subject} {Body} {HtmlBody} {Timezone}", sectionId, subject, body, htmlBody, timezone);
            var regexTicketSectionCustom = new Regex("(\\[\\$TicketService\\.tHdSectionCust\\.(.*?)\\$\\])");
            var matchesTicketService = regexTicketSectionCustom.Matches(body);

            foreach (Match regexResult in matchesTicketService)
            {
                var value = GetCustomValue("tHdSectionCust", sectionId, regexResult.Groups[2].Value, locale, timezone);
                body = body.Replace(regexResult.Groups[1].Value, value);
                htmlBody = htmlBody.Replace(regexResult.Groups[1].Value, value);
            }
            matchesTicketService = regexTicketSectionCustom.Matches(subject);
            foreach (Match regexResult in matchesTicketService)
            {
                var value = GetCustomValue("tHdSectionCust", sectionId, regexResult.Groups[2].Value, locale, timezone);
                subject = subject.Replace(regexResult.Groups[1].Value, value);
            }
        }

        /// <summary>
        /// SLA counterpart using tSlaCust and slaId; an id below 1 turns every token into an empty
        /// string.
        /// </summary>
        public void ProcessTicketSlaCustomColumnVariables(int slaId, ref string subject, ref string body, ref string htmlBody, CultureInfo locale, string timezone)
        {
            Log.Trace("{SlaId} {Subject} {Body} {HtmlBody} {Timezone}", slaId, subject, body, htmlBody, timezone);
            var regexTicketSlaCustom = new Regex("(\\[\\$TicketSLA\\.tSlaCust\\.(.*?)\\$\\])");
            var matchesTicketSla = regexTicketSlaCustom.Matches(body);

            foreach (Match regexResult in matchesTicketSla)
            {
                var value = GetCustomValue("tSlaCust", slaId, regexResult.Groups[2].Value, locale, timezone);
                body = body.Replace(regexResult.Groups[1].Value, value);
                htmlBody = htmlBody.Replace(regexResult.Groups[1].Value, value);
            }
            matchesTicketSla = regexTicketSlaCustom.Matches(subject);
            foreach (Match regexResult in matchesTicketSla)
            {
                var value = GetCustomValue("tSlaCust", slaId, regexResult.Groups[2].Value, locale, timezone);
                subject = subject.Replace(regexResult.Groups[1].Value, value);
            }
        }

        /// <summary>
        /// Ticket counterpart using [$tHdTicketCust.&lt;column&gt;$] and ticketId, with the same
        /// body-then-subject order.
        /// </summary>
        public void ProcessTicketCustomColumnVariables(int ticketId, ref string subject, ref string body, ref string htmlBody, CultureInfo locale, string timezone)
        {
            Log.Trace("{TicketId} {Subject} {Body} {HtmlBody} {Timezone}", ticketId, subject, body, htmlBody, timezone);
            var regexTicketCustom = new Regex("(\\[\\$tHdTicketCust\\.(.*?)\\$\\])");
            var matchesTicket = regexTicketCustom.Matches(body);

            foreach (Match regexResult in matchesTicket)
            {
                var value = GetCustomValue("tHdTicketCust", ticketId, regexResult.Groups[2].Value, locale, timezone);
                body = body.Replace(regexResult.Groups[1].Value, value);
                htmlBody = htmlBody.Replace(regexResult.Groups[1].Value, value);
            }
            matchesTicket = regexTicketCustom.Matches(subject);
            foreach (Match regexResult in matchesTicket)
            {
                var value = GetCustomValue("tHdTicketCust", ticketId, regexResult.Groups[2].Value, locale, timezone);
                subject = subject.Replace(regexResult.Groups[1].Value, value);
            }
        }

        /// <summary>
        /// Turns stored picture references into inline parts. Each quoted attribute value holding a
        /// [$cid:N$] token, e.g. "[$cid:42$]", loads document 42, appends it to attachments under a
        /// fresh GUID and is replaced by "cid:" plus that attachment's UniqueName. Each id is
        /// handled once, and a missing or empty document leaves its token unchanged. The body is
        /// both updated through ref and returned.
        /// </summary>
        public string EncodeEmbeddedPictures(ref string body, ref List<Attachment> attachments)
        {
            Log.Trace("{Body}", body);

            var identificators = new HashSet<int>();
            // The match covers the whole quoted value with no quote or backslash inside, so a
            // token outside quotes is not rewritten; digits too large for int make Convert.ToInt32
            // throw OverflowException.
            var matches = Regex.Matches(body, @"""[^""\\]*\[\$cid:(\d+)\$\]""", RegexOptions.IgnoreCase);

            foreach (Match m in matches)
            {
                var id = Convert.ToInt32(m.Groups[1].Value);

                if (!identificators.Contains(id))
                {
                    identificators.Add(id);

                    var doc = documentRepository.GetById(id);

                    if (doc != null && doc.oDocument != null)
                    {
                        var attachment = new Attachment(doc, Guid.NewGuid());
                        attachments.Add(attachment);

                        // Replaces every occurrence of the exact quoted text, which is why the
                        // same id needs only one attachment.
                        body = body.Replace(m.Value, $"\"cid:{attachment.UniqueName}\"");
                    }
                }
            }

            return body;
        }

        #endregion

        #region Feature Methods

        /// <summary>
        /// Builds the lower-case "table.column" key used by ticketFieldsMap, e.g. ("tHdTicket",
        /// "Priority") gives "thdticket.priority".
        /// </summary>
        private static string CreateTicketFieldsMapping(string table, string column)
        {
            table = table.ToLower();
            column = column.ToLower();
            return string.Format("{0}.{1}", table, column);
        }

        /// <summary>
        /// Parses a list of table.column names separated by commas, semicolons or spaces into
        /// TicketField flags, ignoring case. Unknown names are ignored, and MessageTag, Name,
        /// Deadline, UserFields, Section, Sla and Created are always added, so even null or empty
        /// input returns a non-empty set. For example "tHdTicket.Priority;
        /// tHdTicket.liHdTicketSolverPersonId" yields Priority and Solver plus those defaults.
        /// </summary>
        public TicketField GetTicketFields(string fields)
        {
            Log.Trace("{Fields}", fields);
            var result = TicketField.None;

            if (!string.IsNullOrEmpty(fields))
            {
                var parts = fields.Split(',', ';', ' ');

                foreach (var part in parts)
                {
                    var tmp = TicketField.None;
                    if (ticketFieldsMap.TryGetValue(part.Trim().ToLower(), out tmp))
                    {
                        result |= tmp;
                    }
                }
            }

            return result |
                TicketField.MessageTag |
                TicketField.Name |
                TicketField.Deadline |
                TicketField.UserFields |
                TicketField.Section |
                TicketField.Sla |
                TicketField.Created;
        }

        /// <summary>
        /// Builds the localized "for more details" text with the web application URL and ticket id
        /// filled in, followed by a space. Returns null only when the WebAppUrl property is null;
        /// an empty value still produces the text.
        /// </summary>
        public string GetTicketUrl(int ticketId)
        {
            Log.Trace("{TicketId}", ticketId);
            string mimerexWebAppUrl = propertyRepository.WebAppUrl.Value; //property "WebAppUrl"

            if (mimerexWebAppUrl == null)
            {
                return null;
            }

            return
                string.Format(Localization.ForMoreDetailsSeeColonBrParamHdTicketAspxParam + " ", mimerexWebAppUrl, ticketId);
        }

        /// <summary>
        /// Appends an act's HTML to htmlAtStart. Without HTML, or with actId 0, the plain comment
        /// is HTML-encoded with line breaks turned into &lt;br /&gt; instead. Otherwise embedded
        /// picture tokens are resolved into attachments first, and the body part is wrapped in a
        /// msgbodyform div unless extractBody is false, in which case the HTML is appended whole.
        /// </summary>
        public string InsertHtmlIncludingPictures(string htmlAtStart, string originalHtml, string comment, int actId, ref List<Attachment> attachments, bool extractBody = true)
        {
            Log.Trace("{HtmlAtStart} {OriginalHtml} {Comment} {ActId} {ExtractBody}", htmlAtStart, originalHtml, comment, actId, extractBody);
            if (string.IsNullOrEmpty(originalHtml) || actId == 0)
            {
                return htmlAtStart +
                    GetHtmlFriendly(comment ?? "", true);
            }
            else
            {
                originalHtml = EncodeEmbeddedPictures(ref originalHtml, ref attachments);

                string htmlToInsert;

                if (extractBody)
                    htmlToInsert = "<div class=\"msgbodyform\">" + originalHtml.ExtractBody() + "</div>";
                else
                    htmlToInsert = originalHtml;

                htmlAtStart += htmlToInsert;

                return htmlAtStart;
            }
        }

        /// <summary>
        /// Puts the text and HTML bodies, inline images and file attachments onto mailMessage. At
        /// least one body is required, otherwise ArgumentException is thrown. The HTML passes
        /// through StripJavaScript before it is used.
        /// </summary>
        public void AddContentToEmail(ref MailMessage mailMessage, string plainTextContent, string htmlContent, IEnumerable<Attachment> inlineImages, IEnumerable<tDocument> documents)
        {
            Log.Trace("{PlainTextContent} {HtmlContent}", plainTextContent, htmlContent);
            if (string.IsNullOrEmpty(htmlContent) && string.IsNullOrEmpty(plainTextContent))
            {
                throw new ArgumentException("Both plaintext and HTML content cannot be empty.");
            }

            htmlContent = htmlContent.StripJavaScript(false);

            // A single body becomes the message's only body; with both, plain text is added before
            // HTML as alternate views, and in a multipart/alternative body mail clients prefer the
            // last part they can show, so HTML is favoured where supported.
            if (string.IsNullOrEmpty(htmlContent))
            {
                mailMessage.BodyText = plainTextContent;
            }
            else if (string.IsNullOrEmpty(plainTextContent))
            {
                mailMessage.BodyHtml = htmlContent;
            }
            else
            {
                mailMessage.AlternateViews.Add(CreateAlternateViewFromString(plainTextContent, Encoding.UTF8, "text/plain"));
                mailMessage.AlternateViews.Add(CreateAlternateViewFromString(htmlContent, Encoding.UTF8, "text/html"));
            }

            // Inline images without a content type are skipped; the rest become linked resources
            // that the cid: references in the HTML point to.
            if (inlineImages == null)
            {
                inlineImages = Enumerable.Empty<Attachment>();
            }

            foreach (var inlineImage in inlineImages)
            {
                if (!string.IsNullOrEmpty(inlineImage.ContentType))
                {
                    mailMessage.Resources.Add(inlineImage.ToLinkedResource());
                }
            }

            // Documents already sent inline are matched by DocumentId and not attached again; the
            // rest are copied into Rebex attachments with non-printable characters removed from
            // the file name.
            if (documents != null && documents.Any())
            {
                foreach (var doc in documents)
                {
                    var inlineAttachment = inlineImages.Any(attach => attach.DocumentId == doc.iDocumentId);

                    if (!inlineAttachment)
                    {
                        var attachment = new Attachment(doc, Guid.NewGuid());

                        Rebex.Mail.Attachment attach = new Rebex.Mail.Attachment()
                        {
                            Options = Rebex.Mime.MimeOptions.RemoveInvalidCharacters
                        };
                        // The stream is only open for the SetContent call and is disposed right
                        // after it.
                        using (var stream = attachment.GetStream())
                        {
                            attach.SetContent(stream, attachment.Name.StripNonPrintableCharacters(), attachment.ContentType);
                        }
                        mailMessage.Attachments.Add(attach);
                    }
                }
            }
        }

        private static AlternateView CreateAlternateViewFromString(string viewText, Encoding encoding, string mediaType)
        {
            var result = new AlternateView();
            result.SetContent(viewText, mediaType, encoding);
            return result;
        }

        /// <summary>
        /// Attaches every stored document of an act that has content and is not an embedded image.
        /// A "multipart/related" content type is changed to application/octet-stream on the loaded
        /// document object before attaching, so the file goes out as a plain binary part rather
        /// than as a multipart container.
        /// </summary>
        public void SetAttachments(MailMessage m, int actId)
        {
            Log.Trace("{ActId}", actId);
            foreach (var doc in documentRepository.GetByAct(actId))
            {
                if (doc.oDocument != null)
                {
                    if (!doc.EmbededImage)
                    {
                        Rebex.Mail.Attachment attach = new Rebex.Mail.Attachment()
                        {
                            Options = Rebex.Mime.MimeOptions.RemoveInvalidCharacters
                        };
                        if (doc.sDocumentContentType.Equals("multipart/related"))
                        {
                            doc.sDocumentContentType = "application/octet-stream";
                        }

                        using (var stream = new MemoryStream(doc.oDocument))
                        {
                            attach.SetContent(stream, doc.sDocument.StripNonPrintableCharacters(), doc.sDocumentContentType);
                        }
                        m.Attachments.Add(attach);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the unsubscribe URL from WebAppUrl plus "/Ticket/CancelNotificationsMail", e.g.
        /// person 5 and ticket 42 give "?personId=5&amp;ticketId=42" as the query. With text set
        /// the bare URL is returned, otherwise an anchor with the localized link text.
        /// </summary>
        public string CreateCancelNotificationsLink(int personId, int ticketId, bool text = false)
        {
            Log.Trace("{PersonId} {TicketId} {Text}", personId, ticketId, text);
            var webAppUrl = propertyRepository.WebAppUrl.Value; //property "WebAppUrl"
            var urlLink = webAppUrl + "/Ticket/CancelNotificationsMail?personId=" + personId + "&ticketId=" + ticketId;
            return text
                ? urlLink
                : "<a href=\"" + urlLink + "\" target=\"_blank\">" + Localization.SubscribeLink +
                  "</a>";
        }

        /// <summary>
        /// Queues every message that has at least one To recipient; messages with only Cc or Bcc
        /// recipients are not queued. The dictionary keys are not used.
        /// </summary>
        public void SendEmails(Dictionary<string, MailMessage> messages)
        {
            Log.Trace("");
            foreach (MailMessage message in messages.Values)
            {
                if (message.To.Count > 0)
                {
                    mailQueueService.Queue(message);
                }
            }
        }

        /// <summary>
        /// Single-message form with the same To check.
        /// </summary>
        public void SendEmail(MailMessage m)
        {
            Log.Trace("");
            if (m.To.Count > 0)
            {
                mailQueueService.Queue(m);
            }
        }

        /// <summary>
        /// Rejects ids of zero or below with ArgumentException before asking the repository;
        /// includeEmbeddedImages is passed through unchanged.
        /// </summary>
        public IEnumerable<tDocument> GetApprovalAcceptedOrRejectedDocuments(int approvalItemId, bool includeEmbeddedImages = true)
        {
            Log.Trace("{ApprovalItemId} {IncludeEmbeddedImages}", approvalItemId, includeEmbeddedImages);
            if (approvalItemId <= 0)
            {
                throw new ArgumentException("Approval item ID must be greater than 0.", nameof(approvalItemId));
            }

            return documentRepository.GetByApprovalItem(approvalItemId, includeEmbeddedImages);
        }

        /// <summary>
        /// Keeps only documents that carry content; the Where filter runs when the caller
        /// enumerates the result.
        /// </summary>
        public IEnumerable<tDocument> GetActDocuments(int actId)
        {
            Log.Trace("{ActId}", actId);
            return documentRepository.GetByAct(actId).Where(d => d.oDocument != null);
        }

        /// <summary>
        /// Returns the approver's message for the current approval step, either as HTML or, with
        /// html false, stripped to plain text by HtmlUtils.StripHtml.
        /// </summary>
        public string GetMessageForApprover(int ticketId, int approvalItemId, int personId, int localeId, bool html)
        {
            Log.Trace("{TicketId} {ApprovalItemId} {PersonId} {LocaleId} {Html}", ticketId, approvalItemId, personId, localeId, html);
            var message = approvalItemService.GetActualMessageForApproverForApprovalStep(ticketId, approvalItemId, personId, localeId);
            return html ? message : HtmlUtils.StripHtml(message);
        }

        /// <summary>
        /// Rewrites a stored act after its notification was built: the HTML is saved as sent and
        /// its tag-stripped form as the plain notice. sActTo is only replaced when actTo is given,
        /// and sActMessageId is set from message, becoming null when no message is passed.
        /// multipleRecipents clears the single recipient e-mail, matching
        /// SaveMailMessageNotificationToDb, which stores no separate address for more than one
        /// recipient.
        /// </summary>
        public void UpdateMailNotificationInDb(int actId, string htmlBody, string actTo = null, bool multipleRecipents = false, MailMessage message = null)
        {
            Log.Trace("{ActId} {HtmlBody} {ActTo} {MultipleRecipents}", actId, htmlBody, actTo, multipleRecipents);
            var notice = HtmlUtils.StripHtml(htmlBody);
            var act = actRepository.GetById(actId);
            act.mActNotice = notice;
            act.ActHtml = htmlBody;
            act.sActTo = actTo ?? act.sActTo; // without recipients only the body is updated
            act.sActMessageId = message != null ? message.MessageId.ToString() : null;

            if (multipleRecipents)
            {
                act.sActToEmail = null;
            }

            actRepository.Update(act);
        }

        /// <summary>
        /// A null locale falls back to the database's culture; otherwise the id is taken as an
        /// LCID, and CultureInfo.GetCultureInfo throws CultureNotFoundException for unknown ids.
        /// </summary>
        public CultureInfo GetCultureInfo(int? localeId)
        {
            Log.Trace("{LocaleId}", localeId);
            if (!localeId.HasValue)
            {
                return dbRepository.GetCultureInfo();
            }
            return CultureInfo.GetCultureInfo(localeId.Value);
        }

        /// <summary>
        /// Cuts the subject to SUBJECT_MAX_LENGHT characters: a 200-character subject keeps its
        /// first 150, a 150-character one is returned unchanged. The subject must not be null.
        /// </summary>
        public string CropSubject(string subject)
        {
            Log.Trace("{Subject}", subject);
            if (subject.Length <= SUBJECT_MAX_LENGHT)
            {
                return subject;
            }
            return subject.Remove(SUBJECT_MAX_LENGHT);
        }

        /// <summary>
        /// Composes the HTML notice sent when one approval item finishes: a sentence naming the
        /// result and linking to the ticket by its message tag, a quoted header as if the approver
        /// had been mailed from the section address, and the approver's step message. Results
        /// outside the four handled cases leave the result text empty. ReplaceNewLinesWithBr is
        /// applied to the whole text at the end.
        /// </summary>
        public string BuildApprovalItemFinishedHtmlNotification(tHdTicketApprovalItem.ApprovalResult approvalResult, tHdTicketApprovalItem approvalItem, tHdTicketApproval approval, tPerson approver, tHdTicket ticket, tHdSection section, string subject, int localeId, string timeZone, IFormatProvider dateTimeFormat)
        {
            Log.Trace("{BuildApprovalItemFinishedHtmlNotification}", BuildApprovalItemFinishedHtmlNotification);
            var approvalResultString = "";
            switch (approvalResult)
            {
                case tHdTicketApprovalItem.ApprovalResult.Accepted:
                    // A missing approver gives an empty name rather than an exception.
                    approvalResultString = string.Format(Localization.MatterApprovedParamDot, approver?.sPerson ?? string.Empty);
                    break;
                case tHdTicketApprovalItem.ApprovalResult.Rejected:
                    approvalResultString = string.Format(Localization.MatterRejectedParamDot, approver?.sPerson ?? string.Empty);
                    break;
                case tHdTicketApprovalItem.ApprovalResult.Canceled:
                    approvalResultString = Localization.ApprovalWasCanceledDot;
                    break;
                case tHdTicketApprovalItem.ApprovalResult.Expired:
                    approvalResultString = Localization.ApprovalHasExpiredDot;
                    break;
            }

            var sb = new StringBuilder();
            sb.AppendFormat(Localization.ApprovalItemHasFinishedDot, approvalResultString, StringLib.CreateHtmlLink(propertyRepository.WebAppUrl.Value + "/Ticket/" + ticket.iHdTicketId, ticket.sHdTicketMessageTag));
            sb.AppendLine();
            sb.AppendLine();
            sb.AppendLine();
            sb.Append(Localization.OriginalMessage);
            // The quoted header uses the approval item's start time as Sent, the approver's name
            // and address as To, and an empty body; the To line disappears when there is no
            // approver because its name is then empty.
            sb.Append(GetOriginalMessageHtml("", section.sHdSectionEmail, approvalItemService.GetApprovalItemStarted(approvalItem.iHdTicketApprovalItemId, approval.dHdTicketApprovalStarted), approver?.sPerson ?? string.Empty, approver?.sPersonEmail ?? string.Empty, "", subject, "", "", timeZone, dateTimeFormat));
            sb.Append(approvalItemService.GetActualMessageForApproverForApprovalStep(ticket.iHdTicketId, approvalItem.iHdTicketApprovalItemId, approver?.iPersonId, localeId, false, false));
            return sb.ToString().ReplaceNewLinesWithBr();
        }

        /// <summary>
        /// Collects the act ids written as &lt;div data-act-id="N" in a message, in order and
        /// including repeats. Only this exact spelling with double quotes and a single space
        /// matches, and a number too large for int makes int.Parse throw.
        /// </summary>
        public List<int> GetDataActIdsFromMessage(string message)
        {
            Log.Trace("{Message}", message);
            var actIds = new List<int>();
            Regex regex = new Regex(@"<div data-act-id=""([0-9]+)""");
            foreach (Match match in regex.Matches(message))
            {
                actIds.Add(int.Parse(match.Groups[1].Value));
            }
            return actIds;
        }

        /// <summary>
        /// Stores a sent MailMessage as a new act on the ticket and each attachment as a document
        /// of that act. Bodies are taken from the alternate views by media type or, when none is
        /// found, from BodyHtml or else BodyText. The sender is the system person when senderSystem
        /// is set and left empty otherwise.
        /// </summary>
        public void SaveMailMessageNotificationToDb(MailMessage msg, int ticketId, bool senderSystem = false)
        {
            Log.Trace("{TicketId} {SenderSystem}", ticketId, senderSystem);

            string plainTextBody = null, htmlBody = null;

            foreach (var av in msg.AlternateViews)
            {
                var body = av.ContentString;

                if (av.ContentType.MediaType == "text/plain")
                {
                    plainTextBody = body;
                }
                else if (av.ContentType.MediaType == "text/html")
                {
                    htmlBody = body;
                }
            }

            if (string.IsNullOrEmpty(plainTextBody) && string.IsNullOrEmpty(htmlBody))
            {
                if (!string.IsNullOrEmpty(msg.BodyHtml))
                {
                    htmlBody = msg.BodyHtml;
                }
                else
                {
                    plainTextBody = msg.BodyText;
                }
            }

            var toCount = msg.To.Count;
            string actTo = null;
            string toEmail = null;

            // Several recipients are kept as "Name <address>" entries joined by "; " with no
            // separate address; one recipient is split into the name and address columns; none
            // leaves both null.
            if (toCount > 1)
            {
                actTo = string.Join("; ", msg.To.Select(m => m.DisplayName + " <" + m.Address + ">"));

                // Lists longer than 4000 characters are cut to 3999 and then back to the last ';',
                // so no recipient is stored half-written.
                const int sActToMaxLength = 4000;
                if (actTo.Length > sActToMaxLength)
                {
                    actTo = actTo.Substring(0, sActToMaxLength - 1);
                    var lastDelimeterPos = actTo.LastIndexOf(';');
                    actTo = actTo.Substring(0, lastDelimeterPos);
                }

                toEmail = null;
            }
            else if (toCount == 1)
            {
                actTo = msg.To[0].DisplayName;
                toEmail = msg.To[0].Address;
            }

            // liActKindId is fixed at 1 and the time is the current UTC time; the insert returns
            // the new act id, which the documents below refer to.
            var act = new tAct
            {
                dAct = DateTime.UtcNow,
                liActHdTicketId = ticketId,
                liActKindId = 1,
                sAct = msg.Subject,
                mActNotice = plainTextBody,
                ActHtml = htmlBody,
                sActTo = actTo,
                sActToEmail = toEmail,
                bNoCharge = false,
                liActFromPersonId = senderSystem ? personRepository.GetSystem().iPersonId : (int?)null,
                sActMessageId = msg.MessageId.ToString()
            };
            act.iActId = actRepository.Insert(act);

            // Attachments without a file name fall back to their content id as the document name.
            foreach (var attachment in msg.Attachments)
            {
                var attName = attachment.FileName;
                if (string.IsNullOrEmpty(attName))
                {
                    attName = attachment.ContentId?.Id;
                }

                using (var ms = new MemoryStream())
                {
                    attachment.GetContentStream().CopyTo(ms);
                    var doc = new tDocument
                    {
                        liDocumentActId = act.iActId,
                        sDocument = attName.StripNonPrintableCharacters(),
                        sDocumentContentType = attachment.MediaType,
                        oDocument = ms.ToArray()
                    };
                    doc.iDocumentId = documentRepository.Insert(doc);
                    // Inline references are rewritten from the mail's content id to the stored
                    // document id, in both the [$cid:X$] and the bare cid:X form, producing the
                    // [$cid:documentId$] tokens that EncodeEmbeddedPictures turns back into inline
                    // parts.
                    if (!string.IsNullOrEmpty(htmlBody))
                    {
                        if (!string.IsNullOrEmpty(attachment.ContentId?.Id))
                        {
                            htmlBody = htmlBody.Replace("[$cid:" + attachment.ContentId?.Id + "$]", "[$cid:" + doc.iDocumentId + "$]");
                            htmlBody = htmlBody.Replace("cid:" + attachment.ContentId?.Id, "[$cid:" + doc.iDocumentId + "$]");
                        }
                    }
                }
            }
            // The act was inserted with the HTML as received; it is reloaded and updated only when
            // there are attachments whose references may have been rewritten.
            if (msg.Attachments.Any())
            {
                act = actRepository.GetById(act.iActId);
                act.ActHtml = htmlBody;
                actRepository.Update(act);
            }
        }

        /// <summary>
        /// Asks the SLA deadline repository for the time reached after the given hours within the
        /// opening hours. When the query fails with SqlException the hours are simply added, e.g.
        /// created at 10:00 plus 4.5 hours gives 14:30 regardless of opening hours. A null result
        /// throws ArgumentNullException, which is not caught here.
        /// </summary>
        public DateTime GetContactDeadline(DateTime ticketCreated, double hours, int? openingHoursId)
        {
            Log.Trace("{TicketCreated} {Hours} {OpeningHoursId}", ticketCreated, hours, openingHoursId);
            try
            {
                var date = slaDeadlineRepository.GetDeadline(openingHoursId, ticketCreated, hours);
                if (date.HasValue)
                {
                    return date.Value;
                }
                else
                {
                    throw new ArgumentNullException();
                }
            }
            catch (SqlException)
            {
                return ticketCreated.AddHours(hours);
            }
        }

        /// <summary>
        /// Appends the "deadline can vary" sentence to both bodies. The last character of each is
        /// dropped and the sentence is added before a new period: "... 14:30." becomes "... 14:30
        /// &lt;sentence&gt;.". Both bodies must be non-empty, since Substring with a length of -1
        /// throws.
        /// </summary>
        public void AppendDeadlineCanVaryMessagePart(int ticketId, ref string textBody, ref string htmlBody, IEnumerable<TicketState> slaPausingStates)
        {
            Log.Trace("{TicketId} {TextBody} {HtmlBody}", ticketId, textBody, htmlBody);
            var deadlineCanVaryMessage = string.Format(Localization.DeadlineCanVary, GetDeadlineCanVaryReason(ticketId, slaPausingStates));

            textBody = textBody.Substring(0, textBody.Length - 1);
            htmlBody = htmlBody.Substring(0, htmlBody.Length - 1);
            textBody = textBody + " " + deadlineCanVaryMessage + ".";
            htmlBody = htmlBody + " " + GetHtmlFriendly(deadlineCanVaryMessage) + ".";
        }

        /// <summary>
        /// Explains why an SLA deadline may move. Waiting for the requester contributes its
        /// localized label first; when the repository reports instantState, the localized names of
        /// slaPausingStates are added, with Union dropping duplicates. The parts are joined by ",
        /// ", and when neither condition holds the result is an empty string.
        /// </summary>
        public string GetDeadlineCanVaryReason(int ticketId, IEnumerable<TicketState> slaPausingStates)
        {
            Log.Trace("{TicketId}", ticketId);
            bool instantState = false;
            bool waitingForRequesterForSLA = false;
            string reason = "";

            var slaStatus = ticketRepository.GetSlaPausingStatus(ticketId);
            instantState = slaStatus.instantState;
            waitingForRequesterForSLA = slaStatus.waitingForRequesterForSLA;

            if (instantState || waitingForRequesterForSLA)
            {
                var reasonStates = new List<string>();
                if (waitingForRequesterForSLA)
                {
                    reasonStates.Add(Localization.WaitingForRequester);
                }
                if (instantState)
                {
                    reasonStates = reasonStates.Union(slaPausingStates.Select(s => s.LocalizedState)).ToList();
                }
                reason = string.Join(", ", reasonStates);
            }

            return reason;
        }

        /// <summary>
        /// Adds each person's address to message.To unless their SendNotificationByEmail profile
        /// value is explicitly 0, TryMailAddress rejects the address, or the same address, compared
        /// lower-case, was already added. sameTimeZone ends true only if every added recipient
        /// resolves to the same time zone id as the first one; skipped persons do not count.
        /// FindSystemTimeZoneById throws if the resolved id is not known on the host.
        /// </summary>
        public void GetRecipients(IEnumerable<tPerson> recipients, MailAddress sectionMailAdress, ref MailMessage message, out bool sameTimeZone)
        {
            Log.Trace("");
            MailAddress recipientAdress;
            var first = true;
            TimeZoneInfo firstTimeZone = null;
            sameTimeZone = true;
            List<string> emailAddresses = new List<string>();
            foreach (tPerson person in recipients)
            {
                // A missing profile value counts as enabled; only an explicit 0 opts the person
                // out.
                var notificationByEmail = profileValueService.Get(person.iPersonId, @"Software\ALC\Service Desk\SendNotificationByEmail", false);
                if (notificationByEmail != null && notificationByEmail.IntValue == 0)
                {
                    continue;
                }

                recipientAdress = this.TryMailAddress(person.sPersonEmail, person.sPerson);
                if (recipientAdress != null && !emailAddresses.Contains(recipientAdress.Address.ToLower()))
                {
                    emailAddresses.Add(recipientAdress.Address.ToLower());
                    var personTimeZone1 = TimeZoneInfo.FindSystemTimeZoneById(personService.GetTimeZoneWithFallback(person));
                    personTimeZone1.GetAdjustmentRules();
                    if (first)
                    {
                        firstTimeZone = personTimeZone1;
                        personTimeZone1.GetAdjustmentRules();
                        first = false;
                    }
                    sameTimeZone = sameTimeZone && firstTimeZone.Id == personTimeZone1.Id;
                    message.To.Add(recipientAdress);
                }
            }
        }

        /// <summary>
        /// Returns a new list with existingList first and then each user from usersToAdd not
        /// already present, compared through List.Contains and thus tPerson's Equals. Duplicates
        /// inside usersToAdd are also dropped, because the check runs against the growing copy;
        /// neither input list is modified.
        /// </summary>
        public List<tPerson> AddUniqueUsersToList(List<tPerson> usersToAdd, List<tPerson> existingList)
        {
            Log.Trace("");
            List<tPerson> copy = new List<tPerson>();
            copy.AddRange(existingList);
            foreach (var user in usersToAdd)
            {
                if (!copy.Contains(user))
                {
                    copy.Add(user);
                }
            }
            return copy;
        }

        #endregion

        #region Service Helper

        /// <summary>
        /// Parses the address list string into a Rebex MailAddressCollection and checks it with the
        /// overload below.
        /// </summary>
        public bool ContainsMailAddress(string mailAddressList, string mailToFind)
        {
            Log.Trace("{MailAddressList} {MailToFind}", mailAddressList, mailToFind);
            MailAddressCollection recipientsToRemove = new MailAddressCollection(mailAddressList);
            return this.ContainsMailAddress(recipientsToRemove, mailToFind);
        }

        /// <summary>
        /// Looks for mailToFind using MailComparator's equality rather than the collection's
        /// default comparison.
        /// </summary>
        public bool ContainsMailAddress(MailAddressCollection mailAddressList, string mailToFind)
        {
            Log.Trace("{MailToFind}", mailToFind);
            MailAddress mailAddress = new MailAddress(mailToFind);
            return mailAddressList.Contains(mailAddress, MailComparator.GetInstance());
        }

        /// <summary>
        /// Merges to, cc and from, in that order, into one collection; null strings count as empty,
        /// and this method removes no duplicates itself.
        /// </summary>
        public MailAddressCollection CombineMailAddressList(string to, string cc, string from)
        {
            Log.Trace("{To} {Cc} {From}", to, cc, from);
            MailAddressCollection masterList = new MailAddressCollection(to ?? "");
            MailAddressCollection ccList = new MailAddressCollection(cc ?? "");
            MailAddressCollection ignoreList = new MailAddressCollection(from ?? "");

            foreach (MailAddress mail in ccList)
            {
                masterList.Add(mail);
            }

            foreach (MailAddress mail in ignoreList)
            {
                masterList.Add(mail);
            }

            return masterList;
        }

        /// <summary>
        /// Strips leading reply and forward prefixes repeatedly, ignoring case and the spaces
        /// around them: "RE: Fw: re:Hello" becomes "Hello". Only the three-character forms match,
        /// so "Fwd:" is kept.
        /// </summary>
        public string TrimLeftResponseForward(string text)
        {
            Log.Trace("{Text}", text);
            string result = text.TrimStart();
            while (result.StartsWith("re:", StringComparison.OrdinalIgnoreCase) || result.StartsWith("fw:", StringComparison.OrdinalIgnoreCase))
            {
                result = result.Remove(0, 3).TrimStart();
            }

            return result;
        }

        /// <summary>
        /// Sends one message to many recipients hidden in Bcc, with one queue call per ToChunks(50)
        /// batch. The same MailMessage is reused: a batch's addresses are added, the message is
        /// queued and Bcc is cleared before the next batch. Any exception while adding a single
        /// recipient is swallowed so one bad address does not stop its batch.
        /// </summary>
        public void SendMailAsBccInBatches(MailMessage m, List<string> recipients)
        {
            foreach (var recipientBatch in recipients.ToChunks(50))
            {
                foreach (var recipient in recipientBatch)
                {
                    try
                    {
                        m.Bcc.Add(this.TryMailAddress(recipient));
                    }
                    catch (Exception) { }
                }
                mailQueueService.Queue(m);
                m.Bcc.Clear();
            }
        }

        /// <summary>
        /// Adds the custom message-id header with the message's own Message-ID, or with a newly
        /// generated id when that is empty, so every message passed here carries the header.
        /// </summary>
        public void AddXMimerexMessageIdHeader(ref MailMessage mailMessage)
        {
            if (string.IsNullOrEmpty(mailMessage.MessageId.ToString()))
            {
                mailMessage.Headers.Add("X-Mimerex-MessageId", new MessageId().ToString());
            }
            else
            {
                mailMessage.Headers.Add("X-Mimerex-MessageId", mailMessage.MessageId.ToString());
            }
        }

        /// <summary>
        /// Finds where requester notifications go. A missing ticket throws ArgumentException with
        /// the localized text. Guest requesters use the name and address stored on the ticket;
        /// otherwise the linked person's are used, and a missing person gives null. An invalid or
        /// empty address also gives null through TryMailAddress.
        /// </summary>
        public MailAddress TryGetRequesterMailAddressForNotification(int ticketId)
        {
            Log.Trace("{TicketId}", ticketId);
            var ticket = ticketRepository.GetById(ticketId) ?? throw new ArgumentException(Localization.TicketDoesNotExist);

            if (ticketRequesterUrlService.IsGuestRequester(ticketId))
            {
                return TryMailAddress(ticket.sHdTicketUserEmail, ticket.sHdTicketUser);
            }
            else
            {
                var user = personRepository.GetById(ticket.liHdTicketUserPersonId);

                if (user == null)
                {
                    return null;
                }

                return TryMailAddress(user.PersonEmail, user.sPerson);
            }
        }

        #endregion
    }
}
