/*
 * Sends the email notifications that go out when a service desk ticket is resolved or an approval
 * of it is accepted. It also forwards each event to the Teams notification service. Each public
 * method loads the act or approval item, ticket and section through the repositories and hands the
 * event to Teams first. It returns early when SMTP sending is not configured. Otherwise it builds
 * one message per recipient, switching the thread language to that recipient's culture. Resolution
 * messages can come from a custom template or from built-in localized text. The helper service
 * formats, embeds pictures, attaches files and sends.
 */
using Mimerex.API.AM.Repository;
using Mimerex.API.AM.Service;
using Mimerex.API.Common.Constants;
using Mimerex.API.Common.Model.Context;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Model.Enums;
using Mimerex.API.Common.Model.Filters;
using Mimerex.API.Common.Model.Settings;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository;
using Mimerex.API.Utils;
using Mimerex.Global;
using HtmlAgilityPack;
using Rebex.Mail;
using Rebex.Mime;
using Rebex.Mime.Headers;
using System;
using System.Collections.Generic;
using System.Linq;
using static Mimerex.API.Utils.DateUtil;
using api = Mimerex.API.Utils;
using AS = Mimerex.API.Common.Service.ApplicationSettings;

namespace Mimerex.API.SD.Service.Implementation
{
    /// <summary>
    /// Holds only readonly injected collaborators and no per-call state, so each public method
    /// works from what it loads during that call.
    /// </summary>
    public class NotificationService : ServiceBase, INotificationService
    {
        #region CONSTANTS

        /// <summary>
        /// Maximum subject length in characters. Custom subjects are cut to it directly, and
        /// built-in subjects are cropped by CropAndAddTag so that subject plus tag fits within it.
        /// </summary>
        private const int MessageLengthLimit = 150;

        #endregion

        #region FIELDS

        /// <summary>
        /// Collaborators supplied by the constructor and kept for the lifetime of the service.
        /// </summary>
        private readonly ISmtpService smtpService;
        private readonly IActivationKeyService activationKeyService;
        private readonly IActRepository actRepository;
        private readonly ITicketRepository ticketRepository;
        private readonly ISectionRepository sectionRepository;
        private readonly ITicketService ticketService;
        private readonly ITicketParticipantRepository ticketParticipantRepository;
        private readonly IPersonRepository personRepository;
        private readonly ILocalizationRepository localizationRepository;
        private readonly IPropertyRepository propertyRepository;
        private readonly IAccountRepository accountRepository;
        private readonly ITicketNodeRepository ticketNodeRepository;
        private readonly IObjectRepository objectRepository;
        private readonly INotificationHelperService helper;
        private readonly ISubscriberRepository subscriberRepository;
        private readonly ITicketApprovalItemRepository ticketApprovalItemRepository;
        private readonly ITicketApprovalRepository ticketApprovalRepository;
        private readonly IApprovalSchemaItemRepository approvalSchemaItemRepository;
        private readonly ISectionService sectionService;
        private readonly ITicketStateService ticketStateService;
        private readonly ITicketRelationRepository ticketRelationRepository;
        private readonly IPersonService personService;
        private readonly ISlaRepository slaRepository;
        private readonly ITicketStateRepository ticketStateRepository;
        private readonly IPersonRightsService personRightsService;
        private readonly IStateChangeService changeStateService;
        private readonly IRoleRepository roleRepository;
        private readonly ITeamsNotificationService teamsNotificationService;
        private readonly IProfileValueService profileValueService;

        private readonly IMessageTemplateService messageTemplateService;
        private readonly Uri teamsServiceUri;


        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// Stores every injected dependency as given. Apart from building the Teams URI, it
        /// performs no lookups or validation.
        /// </summary>
        public NotificationService(
            ISmtpService smtpService,
            IActRepository actRepository,
            ITicketRepository ticketRepository,
            ISectionRepository sectionRepository,
            IActivationKeyService activationKeyService,
            ITicketService ticketService,
            ITicketParticipantRepository ticketParticipantRepository,
            IPersonRepository personRepository,
            ILocalizationRepository localizationRepository,
            IPropertyRepository propertyRepository,
            IAccountRepository accountRepository,
            ITicketNodeRepository ticketNodeRepository,
            IObjectRepository objectRepository,
            INotificationHelperService helper,
            ISubscriberRepository subscriberRepository,
            ITicketApprovalItemRepository ticketApprovalItemRepository,
            ITicketApprovalRepository ticketApprovalRepository,
            IApprovalSchemaItemRepository approvalSchemaItemRepository,
            ISectionService sectionService,
            ITicketStateService ticketStateService,
            ITicketRelationRepository ticketRelationRepository,
            IPersonService personService,
            ISlaRepository slaRepository,
            ITicketStateRepository ticketStateRepository,
            IPersonRightsService personRightsService,
            IStateChangeService changeStateService,
            IRoleRepository roleRepository,
            ITeamsNotificationService teamsNotificationService,
            IProfileValueService profileValueService,
            IMessageTemplateService messageTemplateService)
        {
            this.smtpService = smtpService;
            this.activationKeyService = activationKeyService;
            this.actRepository = actRepository;
            this.ticketRepository = ticketRepository;
            this.sectionRepository = sectionRepository;
            this.ticketService = ticketService;
            this.ticketParticipantRepository = ticketParticipantRepository;
            this.personRepository = personRepository;
            this.localizationRepository = localizationRepository;
            this.propertyRepository = propertyRepository;
            this.accountRepository = accountRepository;
            this.ticketNodeRepository = ticketNodeRepository;
            this.objectRepository = objectRepository;
            this.helper = helper;
            this.subscriberRepository = subscriberRepository;
            this.ticketApprovalItemRepository = ticketApprovalItemRepository;
            this.ticketApprovalRepository = ticketApprovalRepository;
            this.approvalSchemaItemRepository = approvalSchemaItemRepository;
            this.sectionService = sectionService;
            this.ticketStateService = ticketStateService;
            this.ticketRelationRepository = ticketRelationRepository;
            this.personService = personService;
            this.slaRepository = slaRepository;
            this.ticketStateRepository = ticketStateRepository;
            this.personRightsService = personRightsService;
            this.changeStateService = changeStateService;
            this.roleRepository = roleRepository;

            this.teamsNotificationService = teamsNotificationService;
            this.teamsServiceUri = new Uri("https://smba.trafficmanager.net/emea/");
            this.profileValueService = profileValueService;
            this.messageTemplateService = messageTemplateService;
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Notifies the ticket requester by email that the ticket was resolved. The email also goes
        /// to participants whose section settings request resolution notices, and it can carry
        /// satisfaction feedback links. It finishes by notifying subscribers.
        /// </summary>
        public void NotifyOnTicketResolved(int actId, string message, string htmlMessage)
        {
            Log.Trace("{ActId} {Message}", new object?[] { actId, message });

            // The act, its ticket and the ticket's opening act must all exist, or an
            // ArgumentException is thrown. A missing foreign key is looked up as id 0.
            tAct currentAct = actRepository.GetById(actId) ?? throw new ArgumentException(Resources.Localization.ActDoesNotExist, "actId");
            tHdTicket ticket = ticketRepository.GetById(currentAct.liActHdTicketId ?? 0) ?? throw new ArgumentException(Resources.Localization.TicketDoesNotExist);
            tAct openingAct = actRepository.GetById(ticket.liHdTicketStartingActId ?? 0) ?? throw new ArgumentException(Resources.Localization.ActDoesNotExist);
            tHdSection section = sectionRepository.GetById(ticket.liHdTicketHdSectionId);
            tPerson person = personRepository.GetById(ticket.liHdTicketUserPersonId);

            // Participants of the ticket together with their per-section settings, used later to
            // copy the resolution email to them.
            List<PersonWithSectionSettings> rolesForPerson = ticketParticipantRepository
                .GetWithSectionSettings(ticket.iHdTicketId, false)
                .ToList();

            // May be null. Then the requester email block below is skipped, but the Teams call
            // still receives the null settings.
            vHdSectionPerson personSettings = sectionRepository.GetSettingsForPerson(ticket.liHdTicketHdSectionId, ticket.liHdTicketUserPersonId);

            // Teams is notified before the SMTP check, so it happens even when email is not
            // configured.
            teamsNotificationService.NotifyOnTicketResolved(actId, ticket, person, personSettings);

            // This early return also skips NotifySubscribersOnTicketResolved at the end, so
            // subscribers get neither email nor Teams notice from this path.
            if (!smtpService.IsSendingEmailsConfigured())
            {
                return;
            }

            // The requester is emailed only with a non-blank ticket email and section settings
            // that enable resolution notices for that person.
            if (!String.IsNullOrWhiteSpace(ticket.sHdTicketUserEmail)
                && personSettings != null
                && personSettings.bHdSectionPersonNotifyUserOnHdTicketResolved)
            {
                MailAddress mailAddress;
                string plain = null;
                // The feedback URL is fetched only when the module checked here is activated. A
                // null `plain` means no feedback links are added in the built-in text.
                if (activationKeyService.IsModuleActivated(2290))
                {
                    plain = ticketService.GetFeedbackUrl(ticket.iHdTicketId);
                }
                // The culture comes from the requester's locale. Localized resource strings and
                // date formats below resolve in that culture until the using block is disposed.
                var culture = helper.GetCultureInfo(person?.iPersonLocaleId);
                using (Utils.LanguageUtil.ChangeThreadLanguageTemporarily(culture))
                {
                    var mailMsg = new MailMessage();
                    // Reads the requester's email preference, defaulting to -1 when no value is
                    // stored. Only the OnlyChangeNotes value suppresses the resolution email. Any
                    // other value, or none, lets it through.
                    var userSendNotificationByEmail = profileValueService.Get(person.iPersonId, "Software\\ALC\\Service Desk\\SendNotificationByEmail", false)?.IntValue ?? -1;
                    // The section address becomes the sender only if it parses. Otherwise From
                    // stays unset.
                    if ((mailAddress = helper.TryMailAddress(section.sHdSectionEmail)) != null)
                    {
                        mailMsg.From = mailAddress;
                    }
                    // Disabled accounts get no email, and neither do participants, because their
                    // addresses are only added inside this block.
                    if (!person.bPersonAccountDisabled && userSendNotificationByEmail != (int)SendNotificationByEmailValue.OnlyChangeNotes)
                    {
                        if ((mailAddress = helper.TryMailAddress(ticket.sHdTicketUserEmail, ticket.sHdTicketUser)) != null)
                        {
                            mailMsg.To.Add(mailAddress);
                            // Each participant whose own settings enable resolution notices is
                            // added to To alongside the requester. Addresses that do not parse are
                            // skipped, and duplicates are not filtered here.
                            foreach (var rpsUser in from rps in rolesForPerson where rps.Settings.bHdSectionPersonNotifyUserOnHdTicketResolved select rps)
                            {
                                var tempMail = helper.TryMailAddress(rpsUser.PersonEmail, rpsUser.Person.sPerson);
                                if (tempMail != null)
                                {
                                    mailMsg.To.Add(tempMail);
                                }
                            }
                            string plainText;
                            string html = "";
                            string timeZone = personService.GetTimeZoneWithFallback(person);
                            // Builds the line stating how long the requester may reopen the
                            // ticket. It uses the resolution date and the section's reopen days,
                            // rendered in the requester's time zone and date format.
                            string _reopenLimitLine = helper.CreateReopenLimitLine(ticket.dHdTicketResolved, section.nHdSectionUserReopenDays, timeZone, culture.DateTimeFormat);

                            var embeddedFilesListForHTmlMessage = new List<Common.Model.Attachment>();
                            LinkedResource imgPlus = null;
                            LinkedResource imgMinus = null;
                            (imgPlus, imgMinus) = helper.SatisfactionFeedbackHelper();

                            // Ticket fields for the notification are loaded in the recipient's
                            // culture via its LCID, so field values come back localized.
                            NotificationModel ticketInfoForNotification = ticketRepository.GetNotificationInfo(ticket.iHdTicketId, culture.LCID);
                            // Asks for a custom template for the resolved event. When it returns
                            // true, its subject, plain text and HTML replace the built-in body.
                            // The feedback image content IDs are passed so the template can embed
                            // them.
                            var customNotification = CustomNotification(
                                ticketInfoForNotification,
                                currentAct,
                                openingAct,
                                ticket,
                                culture,
                                "NotifyUserOnHdTicketResolved",
                                message ?? "",
                                htmlMessage ?? "",
                                out string customSubject,
                                out string customPlainText,
                                out string customHtml,
                                out bool showSatisfactionFeedback,
                                out bool customWasUsed,
                                timeZone,
                                imgPlus.ContentId.Id,
                                imgMinus.ContentId.Id);


                            if (customNotification)
                            {
                                mailMsg.Subject = customSubject;
                                // Cuts a custom subject to its first 150 characters without adding
                                // the ticket tag. Built-in subjects go through CropAndAddTag
                                // instead.
                                mailMsg.Subject = mailMsg.Subject.Length > MessageLengthLimit ? mailMsg.Subject.Remove(MessageLengthLimit) : mailMsg.Subject;
                                plainText = customPlainText;
                                html = customHtml;
                                // Collects pictures embedded in the custom HTML into the list,
                                // which AddContentToEmail later attaches as inline files.
                                html = helper.EncodeEmbeddedPictures(ref html, ref embeddedFilesListForHTmlMessage);
                                html += helper.GetHtmlEnd();
                            }
                            else
                            {
                                // The built-in subject is the ticket title with its message tag
                                // appended.
                                mailMsg.Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);
                                plainText = Resources.Localization.YourRequestWasResolvedDot;
                                // The plain body is the resolved sentence followed by the final
                                // report. It then adds the ticket table limited to the section's
                                // user-visible fields, the ticket URL, the reopen limit and, when
                                // available, the feedback URL.
                                plainText += string.Format(Resources.Localization.BrBrFinalReportColonBrParamBrBr, message ?? "");
                                plainText += helper.GetTicketTable(ticketInfoForNotification, helper.GetTicketFields(section.sHdSectionUserShowFields), timeZone, culture.DateTimeFormat);
                                plainText += helper.GetTicketUrl(ticket.iHdTicketId);
                                plainText += "\n" + _reopenLimitLine + "\n";
                                if (plain != null)
                                {
                                    plainText += "\n" + string.Format(Resources.Localization.FeedbackFillRequest, "", ": " + plain);
                                }
                                html = helper.GetClearHtmlHead();

                                html += helper.GetHtmlFriendly(Resources.Localization.YourRequestWasResolvedDot);
                                html += "<span class=\"title_font\">" + helper.GetHtmlFriendly(Resources.Localization.BrBrFinalReportColonBrBrBr) + "</span>";
                                // Inserts the resolver's message in HTML form, or the plain form
                                // alongside it. The act id is passed so pictures belonging to that
                                // act are added to the embedded file list.
                                html = helper.InsertHtmlIncludingPictures(html, htmlMessage, message, actId, ref embeddedFilesListForHTmlMessage, true);
                                html += "<br>";

                                if (plain != null)
                                {
                                    html += "<p class=\"base_font\" style=\"margin-bottom:4px;\">" + Resources.Localization.FeedbackSatisfied + "</p>";
                                    // Two feedback links share the same URL and differ only in the
                                    // FeedbackGeneral query value. Each shows its image through
                                    // the cid reference matching the resource added below.
                                    html += "<table style=\"margin-bottom:10px;\"><tr><td class=\"img_satisfied\" style=\"text-align:center;padding:0px 12px 6px 12px;margin-right:14px;\"><a style=\"text-decoration:none;color:#0868a3;\" href=\"" + plain + "&FeedbackGeneral=satisfied\">" +
                                            "<img src='cid:" + imgPlus.ContentId.Id + "' alt=\"" + Resources.Localization.FeedbackValue1 + "\"/>" +
                                            "<br>" + Resources.Localization.FeedbackValue1 + "</a></td>";
                                    html += "<td class=\"img_satisfied\" style=\"text-align:center;padding:0px 12px 6px 12px;\"><a style=\"text-decoration:none;color:#0868a3;\" href=\"" + plain + "&FeedbackGeneral=unsatisfied\">" +
                                            "<img src='cid:" + imgMinus.ContentId.Id + "' alt=\"" + Resources.Localization.FeedbackValue2 + "\"/>" +
                                            "<br>" + Resources.Localization.FeedbackValue2 + "</a></td></tr></table>";
                                    // Marks that the feedback images are referenced, so they are
                                    // attached as resources after the body is set.
                                    showSatisfactionFeedback = true;
                                }

                                html += "<span class=\"base_font\">" + helper.GetHtmlFriendly(_reopenLimitLine) + "</span>";
                                // Unlike the plain text, the HTML table shows all ticket fields
                                // rather than only the section's user-visible ones.
                                html += helper.GetHtmlTicketTable(ticketInfoForNotification, Model.TicketField.AllFields, timeZone, culture.DateTimeFormat);

                                html += "</td></tr></table></body></html>";
                                // Converts every remaining CRLF in the assembled HTML to a break
                                // tag. This includes line breaks inside inserted messages and
                                // markup.
                                html = html.Replace("\r\n", "<br />");
                            }
                            // Combines plain text, HTML and inline pictures into the message. No
                            // additional document list is passed here.
                            helper.AddContentToEmail(ref mailMsg, plainText, html, embeddedFilesListForHTmlMessage, null);
                            helper.AddXMimerexMessageIdHeader(ref mailMsg);
                            // The images are added only when HTML exists and feedback links were
                            // emitted, either by the built-in branch or as reported by the custom
                            // template. Otherwise they are left out.
                            if (!string.IsNullOrEmpty(html) && showSatisfactionFeedback)
                            {
                                mailMsg.Resources.Add(imgPlus);
                                mailMsg.Resources.Add(imgMinus);
                            }
                            // Attaches the files belonging to the resolving act before sending.
                            helper.SetAttachments(mailMsg, actId);
                            helper.SendEmail(mailMsg);
                        }
                    }
                }
            }

            // Reached only when email is configured. This runs whether or not the requester email
            // was sent.
            NotifySubscribersOnTicketResolved(actId, message, htmlMessage);
        }



        /// <summary>
        /// Emails each subscriber of the act that the ticket was resolved. It adds an unsubscribe
        /// footer and sends one message per distinct address.
        /// </summary>
        public void NotifySubscribersOnTicketResolved(int actId, string message, string htmlMessage)
        {
            Log.Trace("{ActId} {Message}", new object?[] { actId, message });

            tAct currentAct = actRepository.GetById(actId) ?? throw new ArgumentException(Resources.Localization.ActDoesNotExist, "actId");
            tHdTicket ticket = ticketRepository.GetById(currentAct.liActHdTicketId ?? 0) ?? throw new ArgumentException(Resources.Localization.TicketDoesNotExist);
            // The Teams notice goes out before the SMTP check, so subscribers are notified in
            // Teams even without email.
            teamsNotificationService.NotifySubscribersOnTicketResolved(actId, ticket);

            if (!smtpService.IsSendingEmailsConfigured())
            {
                return;
            }

            tAct openingAct = actRepository.GetById(ticket.liHdTicketStartingActId ?? 0) ?? throw new ArgumentException(Resources.Localization.ActDoesNotExist);
            var section = sectionRepository.GetById(ticket.liHdTicketHdSectionId);
            // Subscribers are looked up by act, and each is handled in its own culture and time
            // zone.
            var subscribers = subscriberRepository.GetForAct(actId);

            // Keyed by recipient address. The first subscriber with a given address gets the
            // message, later duplicates are skipped, and the map is sent in one batch.
            var dictionaryOfEmailsByMessages = new Dictionary<String, MailMessage>();
            foreach (var subscriber in subscribers)
            {
                var culture = helper.GetCultureInfo(subscriber?.iPersonLocaleId);
                using (Utils.LanguageUtil.ChangeThreadLanguageTemporarily(culture))
                {
                    var timeZone = personService.GetTimeZoneWithFallback(subscriber);

                    // Reloaded per subscriber because field values depend on the subscriber's
                    // culture.
                    var ticketInfoForNotification = ticketRepository.GetNotificationInfo(ticket.iHdTicketId, culture.LCID);

                    var mailMsg = new MailMessage();
                    MailAddress mailAddress;
                    if ((mailAddress = helper.TryMailAddress(section.sHdSectionEmail)) != null)
                    {
                        mailMsg.From = mailAddress;
                    }

                    // Skips subscribers whose address does not parse or has already received a
                    // message in this batch.
                    if ((mailAddress = helper.TryMailAddress(subscriber.PersonEmail, subscriber.sPerson)) != null && !dictionaryOfEmailsByMessages.ContainsKey(mailAddress.Address))
                    {
                        mailMsg.To.Add(mailAddress);

                        string plain, html = "";
                        // The short link goes into the HTML footer and the full form into the
                        // plain text. Each is tied to this subscriber and ticket.
                        string unsubscribeUrl = helper.CreateCancelNotificationsLink(subscriber.iPersonId, ticket.iHdTicketId);
                        string unsubscribeUrlFull = helper.CreateCancelNotificationsLink(subscriber.iPersonId, ticket.iHdTicketId, true);

                        var attachments = new List<Common.Model.Attachment>();

                        // Uses the same template event as the requester email but passes no
                        // feedback image IDs, so subscriber messages carry no satisfaction images.
                        var customNotification = CustomNotification(
                        ticketInfoForNotification,
                        currentAct,
                        openingAct,
                        ticket,
                        culture,
                        "NotifyUserOnHdTicketResolved",
                        message ?? "",
                        htmlMessage ?? "",
                        out string customSubject,
                        out string customPlainText,
                        out string customHTML,
                        out bool showSatisfaction,
                        out bool customWasUsed,
                        timeZone);


                        if (customNotification)
                        {
                            mailMsg.Subject = customSubject;
                            mailMsg.Subject = mailMsg.Subject.Length > MessageLengthLimit ? mailMsg.Subject.Remove(MessageLengthLimit) : mailMsg.Subject;
                            plain = customPlainText;
                            plain += "\n\n" + string.Format(Resources.Localization.SubscribeWhyAmIGettingThis, unsubscribeUrlFull);
                            html = customHTML;
                            html += "<br /><hr noshade class=\"quoted_message_line\"><i>" + string.Format(Resources.Localization.SubscribeWhyAmIGettingThis, unsubscribeUrl) + "</i>";
                            // Embedded pictures are encoded after the footer is added, so the
                            // footer is part of the encoded HTML.
                            html = helper.EncodeEmbeddedPictures(ref html, ref attachments);
                            html += helper.GetHtmlEnd();
                        }
                        else
                        {
                            mailMsg.Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);
                            // The built-in text names the ticket by its message tag and includes
                            // the final report. It adds the ticket table limited to the section's
                            // user-visible fields, but no ticket URL or reopen limit.
                            plain = string.Format(Resources.Localization.SubscribeTicketWasResolved, ticket.sHdTicketMessageTag);
                            plain += string.Format(Resources.Localization.BrBrFinalReportColonBrParamBrBr, message ?? "");
                            plain += helper.GetTicketTable(ticketInfoForNotification, helper.GetTicketFields(section.sHdSectionUserShowFields), timeZone, culture.DateTimeFormat);
                            plain += string.Format(Resources.Localization.SubscribeWhyAmIGettingThis, unsubscribeUrlFull);
                            html = helper.GetClearHtmlHead();
                            html += helper.GetHtmlFriendly(string.Format(Resources.Localization.SubscribeTicketWasResolved, ticket.sHdTicketMessageTag));
                            html += "<span class=\"title_font\">" + helper.GetHtmlFriendly(Resources.Localization.BrBrFinalReportColonBrBrBr) + "</span>";
                            html = helper.InsertHtmlIncludingPictures(html, htmlMessage, message, actId, ref attachments, true);
                            html += helper.GetHtmlTicketTable(ticketInfoForNotification, Model.TicketField.AllFields, timeZone, culture.DateTimeFormat);
                            html += "<br /><hr noshade class=\"quoted_message_line\"><i>";
                            html += string.Format(Resources.Localization.SubscribeWhyAmIGettingThis, unsubscribeUrl);
                            html += "</i></body></html>";
                            // CRLFs become break tags only in the built-in HTML. Custom HTML is
                            // left as produced.
                            html = html.Replace("\r\n", "<br />");
                        }

                        helper.AddContentToEmail(ref mailMsg, plain, html, attachments, null);
                        helper.AddXMimerexMessageIdHeader(ref mailMsg);
                        helper.SetAttachments(mailMsg, actId);
                        // The message is stored rather than sent, so all subscriber emails go out
                        // together after the loop.
                        dictionaryOfEmailsByMessages.Add(mailAddress.Address, mailMsg);
                    }
                }
            }
            helper.SendEmails(dictionaryOfEmailsByMessages);
        }


        /// <summary>
        /// Emails the solvers or operators of a ticket that an approval item was accepted. Each
        /// message includes the approver's notes, the ticket table, the requester's last message
        /// and the approval documents.
        /// </summary>
        public void NotifyOnTicketAccepted(int ticketApprovalItemId)
        {
            Log.Trace("{TicketApprovalItemId}", ticketApprovalItemId);

            var ticketApprovalItem = ticketApprovalItemRepository.GetById(ticketApprovalItemId);
            // An unknown approval item ends the call silently, before any Teams or email notice. A
            // missing ticket, by contrast, throws.
            if (ticketApprovalItem == null)
            {
                return;
            }

            var ticketApproval = ticketApprovalRepository.GetById(ticketApprovalItem.liHdTicketApprovalItemHdTicketApprovalId);
            int ticketId = ticketApproval.liHdTicketApprovalHdTicketId;
            var ticket = ticketRepository.GetById(ticketId) ?? throw new ArgumentException(Resources.Localization.TicketDoesNotExist);
            // Teams is notified before the SMTP check, so it does not depend on email
            // configuration.
            teamsNotificationService.NotifyOnTicketAccepted(ticket);


            if (!smtpService.IsSendingEmailsConfigured())
            {
                return;
            }

            string comment = ticketApprovalItem.mHdTicketApprovalItemNotes;
            var section = sectionRepository.GetById(ticket.liHdTicketHdSectionId);
            // Recipients are the ticket's solvers or operators, resolved from the ticket's
            // starting act (id 0 when that act id is null).
            var solverIds = ticketService.GetTicketSolverOrOperators("1 = 1", ticket.liHdTicketStartingActId ?? 0).ToList();
            // May be null. Then no original message is quoted in the emails.
            var lastProcessFromRequester = actRepository.GetLastProcessFromRequester(ticketId);
            var sortedEmailMessages = new Dictionary<string, MailMessage>();

            // Loaded once and attached to every recipient's message.
            var documentList = helper.GetApprovalAcceptedOrRejectedDocuments(ticketApprovalItemId);

            foreach (var recipient in solverIds)
            {
                var culture = helper.GetCultureInfo(recipient?.iPersonLocaleId);
                using (Utils.LanguageUtil.ChangeThreadLanguageTemporarily(culture))
                {
                    var timeZone = personService.GetTimeZoneWithFallback(recipient);

                    // Loads the ticket fields in each recipient's culture so values are localized
                    // per message.
                    var ticketInfoForNotification = ticketRepository.GetNotificationInfo(ticketApproval.liHdTicketApprovalHdTicketId, culture.LCID);
                    var mailMsg = new MailMessage();
                    MailAddress mail;
                    if ((mail = helper.TryMailAddress(section.sHdSectionEmail)) != null)
                    {
                        mailMsg.From = mail;
                    }

                    // Skips recipients whose address does not parse or who already have a message
                    // keyed by that address.
                    if ((mail = helper.TryMailAddress(recipient.sPersonEmail, recipient.sPerson)) != null && !sortedEmailMessages.ContainsKey(mail.Address))
                    {
                        mailMsg.To.Add(mail);
                        mailMsg.Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);
                        string plain;
                        string html = helper.GetClearHtmlHead();
                        html += helper.GetHtmlFriendly(Resources.Localization.RequestWasAcceptedDot);
                        plain = Resources.Localization.RequestWasAcceptedDot;
                        var embeddedFilesListForHTmlComment = new List<Common.Model.Attachment>();
                        // The comment section appears only for non-empty approver notes. Pictures
                        // in the HTML notes are gathered under the approval item id.
                        if (comment != null && comment.Length > 0)
                        {
                            plain += string.Format(Resources.Localization.BrBrCommentColonBrParam + " ", comment);
                            html += "<span class=\"title_font\">" + helper.GetHtmlFriendly(Resources.Localization.BrBrCommentColonBr) + "</span>";
                            string htmlComment = ticketApprovalItem.ApprovalItemNotesHtml;
                            html = helper.InsertHtmlIncludingPictures(html, htmlComment, comment, ticketApprovalItemId, ref embeddedFilesListForHTmlComment, true);
                        }
                        plain += Environment.NewLine;
                        plain += Environment.NewLine;

                        // Both plain and HTML tables show all ticket fields, and the plain text
                        // also carries the ticket URL.
                        plain += helper.GetTicketTable(ticketInfoForNotification, Model.TicketField.AllFields, timeZone, culture.DateTimeFormat);
                        plain += helper.GetTicketUrl(ticketId);

                        html += helper.GetHtmlTicketTable(ticketInfoForNotification, Model.TicketField.AllFields, timeZone, culture.DateTimeFormat);

                        if (lastProcessFromRequester != null)
                        {
                            plain += Environment.NewLine;
                            string originalMessage = helper.GetOriginalMessage(lastProcessFromRequester, timeZone, culture.DateTimeFormat);
                            plain += originalMessage;
                            html += "<br />";

                            string originalMessageHtml = helper.GetOriginalMessageHtml(lastProcessFromRequester, timeZone, culture.DateTimeFormat);
                            // Only the body of the quoted HTML is kept so that it can nest inside
                            // this email's own HTML document. Its pictures are gathered under the
                            // quoted act's id.
                            originalMessageHtml = StringLib.ExtractBody(originalMessageHtml);
                            html = helper.InsertHtmlIncludingPictures(html, originalMessageHtml, originalMessage, lastProcessFromRequester.iActId, ref embeddedFilesListForHTmlComment, true);
                        }

                        html += "<br /><br /></td></tr></table></body></html>";
                        // Converts CRLFs in the finished HTML, quoted message included, to break
                        // tags.
                        html = html.Replace("\r\n", "<br />");
                        helper.AddContentToEmail(ref mailMsg, plain, html, embeddedFilesListForHTmlComment, documentList);
                        helper.AddXMimerexMessageIdHeader(ref mailMsg);
                        sortedEmailMessages.Add(mail.Address, mailMsg);
                    }
                }
            }
            // Sends all per-recipient messages together, one per distinct address.
            helper.SendEmails(sortedEmailMessages);
        }

        /// <summary>
        /// Builds a subject of at most 150 characters from the title plus " (tag)". For example, a
        /// 6-character tag reserves 9 characters, leaving max 141. A 200-character title is cut to
        /// 138 and gets "...", and the tag suffix then brings the total to 150. Titles within max
        /// are kept whole.
        /// </summary>
        private string CropAndAddTag(string subject, string requestTag)
        {
            var ret = subject;
            // The 3 extra characters are the space, the opening and the closing parenthesis around
            // the tag.
            var tagLengthWithAddedCharacters = requestTag.Length + 3;
            var max = MessageLengthLimit - tagLengthWithAddedCharacters;
            if (ret.Length > max)
            {
                // Trims 3 characters below max to leave room for the appended ellipsis.
                ret = ret.TrimToLength(max - 3);
                ret += "...";
            }
            ret = ret + " (" + requestTag + ")";
            return ret;
        }

        #endregion
    }
}
