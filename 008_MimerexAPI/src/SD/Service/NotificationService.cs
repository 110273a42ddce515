/*
 * Sends email notifications when a ticket is resolved and when a ticket approval is accepted,
 * after first passing each event to teamsNotificationService. Each public method loads the act or
 * approval item and its ticket, then stops before any email work if SMTP sending is not
 * configured. Each message is built inside a temporary thread-language scope, so localized text,
 * time zone and date format follow the recipient. The text comes either from CustomNotification or
 * from a default plain and HTML body. Resolving first mails the requester and then calls the
 * subscriber method, while the batch methods collect one message per address before sending them
 * together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Rebex.Mail;
using MailMessage = Rebex.Mail.MailMessage;
using Rebex.Mime.Headers;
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
using Attachment = Mimerex.API.Common.Model.Attachment;
using Mimerex.API.AM.Repository.Interfaces;

namespace Mimerex.API.SD.Service
{
	public partial class NotificationService : ServiceBase, INotificationService
	{
		/// <summary>
		/// Caps subject length. Default subjects are sized by CropAndAddTag to end exactly at this
		/// limit, and custom subjects are cut to their first 150 characters.
		/// </summary>
		private const int MessageLengthLimit = 150;

		/// <summary>
		/// Collaborators below are assigned only by the constructor and only read by the
		/// notification methods. helper does most of the formatting, attachment handling and
		/// sending.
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
        private readonly ITicketRequesterUrlService ticketRequesterUrlService;

        /// <summary>
        /// Receives every dependency by injection and only stores it. Nothing is looked up or
        /// validated here, so a null argument only fails when its field is first used.
        /// </summary>
        public NotificationService(ISmtpService smtpService, IActRepository actRepository, ITicketRepository ticketRepository, ISectionRepository sectionRepository, IActivationKeyService activationKeyService, ITicketService ticketService, ITicketParticipantRepository ticketParticipantRepository, IPersonRepository personRepository, ILocalizationRepository localizationRepository, IPropertyRepository propertyRepository, IAccountRepository accountRepository, ITicketNodeRepository ticketNodeRepository, IObjectRepository objectRepository, INotificationHelperService helper, ISubscriberRepository subscriberRepository, ITicketApprovalItemRepository ticketApprovalItemRepository, ITicketApprovalRepository ticketApprovalRepository, IApprovalSchemaItemRepository approvalSchemaItemRepository, ISectionService sectionService, ITicketStateService ticketStateService, ITicketRelationRepository ticketRelationRepository, IPersonService personService, ISlaRepository slaRepository, ITicketStateRepository ticketStateRepository, IPersonRightsService personRightsService, IStateChangeService changeStateService, IRoleRepository roleRepository, ITeamsNotificationService teamsNotificationService, IProfileValueService profileValueService, IMessageTemplateService messageTemplateService, ITicketRequesterUrlService ticketRequesterUrlService)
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
            this.profileValueService = profileValueService;
            this.messageTemplateService = messageTemplateService;
            this.ticketRequesterUrlService = ticketRequesterUrlService;
        }

        /// <summary>
        /// Notifies the requester that the ticket of act actId was resolved, with message and
        /// htmlMessage as the final report, then notifies subscribers. A missing act, ticket or
        /// starting act throws ArgumentException before anything is sent. The starting act is
        /// handed to CustomNotification alongside the resolving act.
        /// </summary>
        public void NotifyOnTicketResolved(int actId, string message, string htmlMessage)
		{
			Log.Trace("{ActId} {Message}", actId, message);

			var item = actRepository.GetById(actId) ?? throw new ArgumentException(Mimerex.API.Resources.Localization.ActDoesNotExist, nameof(actId));
			var ticket = ticketRepository.GetById(item.liActHdTicketId) ?? throw new ArgumentException(Mimerex.API.Resources.Localization.TicketDoesNotExist);
			// A ticket without a starting act is looked up with id 0, and the throw fires whenever
			// that lookup returns null.
			var lastbutoneact = actRepository.GetById(ticket.liHdTicketStartingActId ?? 0) ?? throw new ArgumentException(Mimerex.API.Resources.Localization.ActDoesNotExist);

			var section = sectionRepository.GetById(ticket.liHdTicketHdSectionId);
			var person = personRepository.GetById(ticket.liHdTicketUserPersonId);
			// Participants with their section settings; they are used only to copy opted-in
			// operators on the requester's email.
			var operators = ticketParticipantRepository.GetWithSectionSettings(ticket.iHdTicketId, false).ToList();
		    // Section settings of the requester. A null result makes the check below false, so no
		    // requester email is built.
		    var opinfo = sectionRepository.GetSettingsForPerson(ticket.liHdTicketHdSectionId, ticket.liHdTicketUserPersonId);
		    // The teams notification runs before the SMTP check, so it happens even when email is
		    // not configured.
		    teamsNotificationService.NotifyOnTicketResolved(actId, ticket, person, opinfo);
            // send email notification
			if (!smtpService.IsSendingEmailsConfigured())
			{
				// Returning here also skips NotifySubscribersOnTicketResolved at the end of this
				// method, including its teams call.
				return;
			}

		    if (!string.IsNullOrWhiteSpace(ticket.sHdTicketUserEmail) && opinfo?.bHdSectionPersonNotifyUserOnHdTicketResolved == true)
			{
			    string feedbackUrl = null;
                // A feedback URL is fetched only when module 2290 is activated. Otherwise
                // feedbackUrl stays null, which also leaves the feedback text and links out of the
                // default body.
                if (this.activationKeyService.IsModuleActivated(2290))
			    {
			        feedbackUrl = this.ticketService.GetFeedbackUrl(ticket.iHdTicketId);
			    }
                // The requester's locale id selects the culture, which drives the localized
                // strings, the LCID for the notification info and the date format.
                var culture = this.helper.GetCultureInfo(person?.iPersonLocaleId);
				// Localization strings and culture-dependent formatting below are read inside this
				// scope, which ends when the using block disposes.
				using (LanguageUtil.ChangeThreadLanguageTemporarily(culture))
				{
				    var email = new MailMessage();

				    // Per-person email preference. A stored 0 opts the requester out, while a
				    // missing profile value becomes -1 and counts as opted in.
				    var prefSetting = this.profileValueService.Get(person.iPersonId, @"Software\ALC\Service Desk\SendNotificationByEmail")?.IntValue ?? -1;

                    // From is set only when the section address parses; otherwise it is left
                    // unset.
                    if (this.helper.TryMailAddress(section.sHdSectionEmail) is {} sendingAs)
                        email.From = sendingAs;

				    // A disabled account or an opt-out skips the whole email, including the copies
				    // to operators.
				    if (!person.bPersonAccountDisabled && prefSetting != 0)
				    {
                        //notify user
                        if (this.helper.TryMailAddress(ticket.sHdTicketUserEmail, ticket.sHdTicketUser) is { } mailTo)
                        {
                            email.To.Add(mailTo);
                            // Operators are added only after the requester address proved valid,
                            // and only those whose section setting asks for resolve notifications.
                            // Operator addresses that fail to parse are skipped silently.
                            foreach (var op in operators.Where(rps => rps.Settings.bHdSectionPersonNotifyUserOnHdTicketResolved))
                            {
                                if (this.helper.TryMailAddress(op.PersonEmail, op.Person.sPerson) is { } opMail)
                                    email.To.Add(opMail);
                            }

                            string body;
                            string htmlBody = "";
                            var timeZone = this.personService.GetTimeZoneWithFallback(person);
                            // Reopen-deadline text built from the resolve date and the section's
                            // reopen days in the requester's time zone. It is appended to both
                            // default bodies.
                            var limitDate = helper.CreateReopenLimitLine(ticket.dHdTicketResolved, section.nHdSectionUserReopenDays, timeZone, culture.DateTimeFormat);
                            var attachments = new List<Attachment>();
                            // The picture resources are created up front because their content ids
                            // are needed by CustomNotification and by the default HTML. They are
                            // attached further down only when the HTML uses them.
                            LinkedResource feedbackPicSatisfied = null;
                            LinkedResource feedbackPicUnsatisfied = null;
                            (feedbackPicSatisfied, feedbackPicUnsatisfied) = helper.SatisfactionFeedbackHelper();

							// Ticket data for the tables, localized through the culture's LCID.
							var moduleNotificationInfo = this.ticketRepository.GetNotificationInfo(ticket.iHdTicketId, culture.LCID);

							// When CustomNotification returns true, its subject and bodies replace
							// the default text for the NotifyUserOnHdTicketResolved event, and
							// null messages are passed as empty strings. Its withAttachement
							// output decides below whether the feedback pictures are attached.
							if (CustomNotification(moduleNotificationInfo, item, lastbutoneact, ticket, culture, "NotifyUserOnHdTicketResolved", message ?? "", htmlMessage ?? "", out var subject, out var plainTextBody, out var htmlBodyCustom, out var withAttachement, out var isHtml, timeZone, feedbackPicSatisfied.ContentId.Id, feedbackPicUnsatisfied.ContentId.Id, true))
							{
								email.Subject = subject;
								// Remove keeps the first 150 characters, so a 160-character
								// template subject is cut to 150, and shorter ones pass unchanged.
								email.Subject = (email.Subject.Length > MessageLengthLimit) ? email.Subject.Remove(MessageLengthLimit) : email.Subject;
								body = plainTextBody;
								htmlBody = htmlBodyCustom;
								// Pictures embedded in the template HTML are moved into the
								// attachments list before the closing HTML is appended.
								htmlBody = helper.EncodeEmbeddedPictures(ref htmlBody, ref attachments);
								htmlBody += helper.GetHtmlEnd();
							}
							else
						    {


                                // The detail URL goes into the HTML ticket table, and the URL text
                                // is appended to the plain body.
                                var detailUrl = this.ticketRequesterUrlService.GetTicketDetailUrlForRequesterNotification(ticket.iHdTicketId);
                                var ticketUrlForRequesterHtml =
                                    this.ticketRequesterUrlService.GetTicketUrlTextForRequesterNotification(ticket.iHdTicketId);


						        // Default subject is the ticket title cropped to fit, followed by
						        // the ticket tag in parentheses.
						        email.Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);

						        body = Localization.YourRequestWasResolvedDot;
                                body += string.Format(Localization.BrBrFinalReportColonBrParamBrBr, message ?? "");

                                // The plain table shows only the fields the section lets users
                                // see, while the HTML table further down uses all fields.
                                body += helper.GetTicketTable(moduleNotificationInfo, helper.GetTicketFields(section.sHdSectionUserShowFields), timeZone, culture.DateTimeFormat);
                                body += ticketUrlForRequesterHtml;
                                body += "\n" + limitDate + "\n";

                                if (feedbackUrl != null)
                                {
                                    body += "\n" + string.Format(Localization.FeedbackFillRequest, "", ": " + feedbackUrl);
                                }

                                // The HTML body is built in parallel with the plain body from the
                                // same localized strings.
                                htmlBody = helper.GetClearHtmlHead();
                                htmlBody += helper.GetHtmlFriendly(Localization.YourRequestWasResolvedDot);
                                htmlBody += @"<span class=""title_font"">" + helper.GetHtmlFriendly(Localization.BrBrFinalReportColonBrBrBr) + "</span>";
                                // Adds the final report and collects any pictures it references
                                // from act actId into attachments.
                                htmlBody = helper.InsertHtmlIncludingPictures(htmlBody, htmlMessage, message, actId, ref attachments);
                                htmlBody += "<br>";

                                if (feedbackUrl != null)
                                {
                                    // Two links append FeedbackGeneral=satisfied or
                                    // FeedbackGeneral=unsatisfied to feedbackUrl. Their images
                                    // point by cid to the content ids of the two linked resources.
                                    htmlBody += @"<p class=""base_font"" style=""margin-bottom:4px;"">" + Localization.FeedbackSatisfied + "</p>";
                                    htmlBody +=
                                        @"<table style=""margin-bottom:10px;""><tr><td class=""img_satisfied"" style=""text-align:center;padding:0px 12px 6px 12px;margin-right:14px;"">" +
                                        @"<a style=""text-decoration:none;color:#0868a3;"" href=""" + feedbackUrl + @"&FeedbackGeneral=satisfied"">" +
                                        @"<img src='cid:" + feedbackPicSatisfied.ContentId.Id + @"' alt=""" + Localization.FeedbackValue1 + @"""/><br>" + Localization.FeedbackValue1 + "</a></td>";
                                    htmlBody +=
                                        @"<td class=""img_satisfied"" style=""text-align:center;padding:0px 12px 6px 12px;"">" +
                                        @"<a style=""text-decoration:none;color:#0868a3;"" href=""" + feedbackUrl + @"&FeedbackGeneral=unsatisfied"">" +
                                        @"<img src='cid:" + feedbackPicUnsatisfied.ContentId.Id + @"' alt=""" + Localization.FeedbackValue2 + @"""/><br>" + Localization.FeedbackValue2 + "</a></td></tr></table>";
                                    // Records that the cid images are referenced, so the linked
                                    // resources get added to the email below.
                                    withAttachement = true;
                                }
                                htmlBody += @"<span class=""base_font"">" + helper.GetHtmlFriendly(limitDate) + "</span>";
                                htmlBody += helper.GetHtmlTicketTable(moduleNotificationInfo, TicketField.AllFields, timeZone, culture.DateTimeFormat, false, detailUrl);

                                htmlBody += "</td></tr></table></body></html>";
                                // Turns CRLF line breaks from the localized text and the message
                                // into HTML breaks after the whole body is assembled.
                                htmlBody = htmlBody.Replace("\r\n", "<br />");
							}


							// Plain and HTML bodies and the collected picture attachments are set
							// on the email before the header and resources are added.
							helper.AddContentToEmail(ref email, body, htmlBody, attachments);
							helper.AddXMimerexMessageIdHeader(ref email);

							// The feedback pictures are attached only when there is an HTML body
							// that refers to them; otherwise the cid references would have nothing
							// to resolve to.
							if (!string.IsNullOrEmpty(htmlBody) && withAttachement)
                            {
                                email.Resources.Add(feedbackPicSatisfied);
                                email.Resources.Add(feedbackPicUnsatisfied);
                            }
						    // Adds the act's own attachments to the finished message.
						    helper.SetAttachments(email, actId);

						    // The requester and the copied operators share this single message.
						    helper.SendEmail(email);
                        }
                    }

				}
			}

			// Subscribers are notified after the requester, and only when the SMTP check above did
			// not return.
			this.NotifySubscribersOnTicketResolved(actId, message, htmlMessage);
		}

		/// <summary>
		/// Notifies every subscriber of act actId that its ticket was resolved, with one message
		/// per distinct address. The act and ticket are loaded again here, so the method also works
		/// when it is called on its own. The starting act is loaded only after the SMTP check, so a
		/// missing starting act throws only when sending is configured.
		/// </summary>
		public void NotifySubscribersOnTicketResolved(int actId, string message, string htmlMessage)
        {
            Log.Trace("{ActId} {Message}", actId, message);

            
            var item = actRepository.GetById(actId) ?? throw new ArgumentException(Mimerex.API.Resources.Localization.ActDoesNotExist, nameof(actId));
            var ticket = ticketRepository.GetById(item.liActHdTicketId) ?? throw new ArgumentException(Mimerex.API.Resources.Localization.TicketDoesNotExist);

            this.teamsNotificationService.NotifySubscribersOnTicketResolved(actId, ticket);
            // send email notification
            if (!smtpService.IsSendingEmailsConfigured())
            {
                return;
            }

            var lastbutoneact = actRepository.GetById(ticket.liHdTicketStartingActId??0) ?? throw new ArgumentException(Mimerex.API.Resources.Localization.ActDoesNotExist);

            var section = sectionRepository.GetById(ticket.liHdTicketHdSectionId);

            var subscribers = subscriberRepository.GetForAct(actId);
            // Keyed by recipient address. It removes duplicate addresses and holds the batch that
            // is sent once after the loop.
            var messages = new Dictionary<string, MailMessage>();
            foreach (var subscriber in subscribers)
            {
                // Each subscriber gets their own culture, time zone and notification info, so one
                // batch can mix languages.
                var culture = this.helper.GetCultureInfo(subscriber?.iPersonLocaleId);
                using (LanguageUtil.ChangeThreadLanguageTemporarily(culture))
                {
                    var timeZone = this.personService.GetTimeZoneWithFallback(subscriber);
                    var moduleNotificationInfo = this.ticketRepository.GetNotificationInfo(ticket.iHdTicketId, culture.LCID);

                    var email = new MailMessage();
                    if (this.helper.TryMailAddress(section.sHdSectionEmail) is { } sendingAs)
                        email.From = sendingAs;

                    // The ContainsKey check is needed because Dictionary.Add throws on a duplicate
                    // key. If two subscribers share an address, only the first one gets a message,
                    // in that subscriber's language.
                    if (this.helper.TryMailAddress(subscriber.PersonEmail, subscriber.sPerson) is { } mailTo && !messages.ContainsKey(mailTo.Address))
				    {
				        email.To.Add(mailTo);
                        
                        string body;
                        var htmlBody = "";
                        // Two forms of the same cancel-subscription link, one with the flag set to
                        // true, used in the footer of the plain and HTML bodies.
                        var plainCancelUrl = this.helper.CreateCancelNotificationsLink(subscriber.iPersonId, ticket.iHdTicketId);
                        var htmlCancelUrl = this.helper.CreateCancelNotificationsLink(subscriber.iPersonId, ticket.iHdTicketId, true);

                        var attachments = new List<Attachment>();


						// Null picture ids mean subscriber mails carry no feedback pictures, so
						// withAttachement is not used in this method.
						if (CustomNotification(moduleNotificationInfo, item, lastbutoneact, ticket, culture, "NotifyUserOnHdTicketResolved", message ?? "", htmlMessage ?? "", out var subject, out var plainTextBody, out var htmlBodyCustom, out var withAttachement, out var isHtml, timeZone, null, null, true))
						{
                            email.Subject = subject;
							email.Subject = (email.Subject.Length > MessageLengthLimit) ? email.Subject.Remove(MessageLengthLimit) : email.Subject;
							body = plainTextBody;
							// Both bodies end with a note explaining the subscription, with a link
							// to cancel it.
							body += "\n\n" + string.Format(Localization.SubscribeWhyAmIGettingThis, htmlCancelUrl);
							htmlBody = htmlBodyCustom;
							htmlBody += @"<br /><hr noshade class=""quoted_message_line""><i>" + string.Format(Localization.SubscribeWhyAmIGettingThis, plainCancelUrl) + @"</i>";
							htmlBody = helper.EncodeEmbeddedPictures(ref htmlBody, ref attachments);
							htmlBody += helper.GetHtmlEnd();
						}
						else
                        {

                            email.Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);

						    // The default text names the ticket by its tag, because a subscriber
						    // is not necessarily the requester.
						    body = string.Format(Localization.SubscribeTicketWasResolved, ticket.sHdTicketMessageTag);
						    body += string.Format(Localization.BrBrFinalReportColonBrParamBrBr, message ?? "");
                            body += helper.GetTicketTable(moduleNotificationInfo, helper.GetTicketFields(section.sHdSectionUserShowFields), timeZone, culture.DateTimeFormat);
                            body += string.Format(Localization.SubscribeWhyAmIGettingThis, htmlCancelUrl);

                            htmlBody = helper.GetClearHtmlHead();
						    htmlBody += helper.GetHtmlFriendly(string.Format(Localization.SubscribeTicketWasResolved, ticket.sHdTicketMessageTag));
                            htmlBody += @"<span class=""title_font"">" + helper.GetHtmlFriendly(Localization.BrBrFinalReportColonBrBrBr) + "</span>";
                            htmlBody = helper.InsertHtmlIncludingPictures(htmlBody, htmlMessage, message, actId, ref attachments);
                            htmlBody += helper.GetHtmlTicketTable(moduleNotificationInfo, TicketField.AllFields, timeZone, culture.DateTimeFormat);
                            htmlBody += @"<br /><hr noshade class=""quoted_message_line""><i>";
						    htmlBody += string.Format(Localization.SubscribeWhyAmIGettingThis, plainCancelUrl);
						    htmlBody += @"</i></body></html>";
						    // CRLF breaks become HTML breaks, as in the requester email.
						    htmlBody = htmlBody.Replace("\r\n", "<br />");
						}

						helper.AddContentToEmail(ref email, body, htmlBody, attachments);
						helper.AddXMimerexMessageIdHeader(ref email);
						// The act's attachments are added to each subscriber's message separately.
						helper.SetAttachments(email, actId);

						messages.Add(mailTo.Address, email);
				    }
                }
            }
            // Sends the whole batch after the loop; with no subscribers or no valid addresses the
            // dictionary is empty.
            helper.SendEmails(messages);
        }



        /// <summary>
        /// Mails the ticket's solver or operators that a ticket approval item was accepted,
        /// including the approver's notes, the ticket table and the requester's last message. An
        /// unknown approval item id returns silently, but a missing ticket throws
        /// ArgumentException.
        /// </summary>
        public void NotifyOnTicketAccepted(int ticketApprovalItemId)
		{
            Log.Trace("{TicketApprovalItemId}", ticketApprovalItemId);

            var ticketApprovalitem = ticketApprovalItemRepository.GetById(ticketApprovalItemId);
		    if (ticketApprovalitem == null)
                return;

            var ticketApproval = ticketApprovalRepository.GetById(ticketApprovalitem.liHdTicketApprovalItemHdTicketApprovalId);
            var ticketId = ticketApproval.liHdTicketApprovalHdTicketId;
            var ticket = ticketRepository.GetById(ticketId) ?? throw new ArgumentException(Mimerex.API.Resources.Localization.TicketDoesNotExist);
            // The teams notification is sent before the SMTP check, so it does not depend on email
            // being configured.
            teamsNotificationService.NotifyOnTicketAccepted(ticket);
            //send email if SMTP server is configured
            if (!smtpService.IsSendingEmailsConfigured())
                return;

            // Plain-text notes. Their HTML variant, ApprovalItemNotesHtml, is inserted alongside
            // them below.
            var notesTextFormat = ticketApprovalitem.mHdTicketApprovalItemNotes;

            var section = sectionRepository.GetById(ticket.liHdTicketHdSectionId);
            var operators = ticketService.GetTicketSolverOrOperators("1 = 1", ticket.liHdTicketStartingActId ?? 0);
            // The last message the requester sent on this ticket, quoted at the end of each email
            // when it exists.
            var lastProcessFromRequester = actRepository.GetLastProcessFromRequester(ticketId);

            var messages = new Dictionary<string, MailMessage>();
            // Approval documents are fetched once and added to every operator's message.
            var files = helper.GetApprovalAcceptedOrRejectedDocuments(ticketApprovalItemId);

            foreach (var person in operators)
            {
                var culture = this.helper.GetCultureInfo(person?.iPersonLocaleId);
                using (LanguageUtil.ChangeThreadLanguageTemporarily(culture))
                {
                    var timeZone = this.personService.GetTimeZoneWithFallback(person);
                    var moduleNotificationInfo = this.ticketRepository.GetNotificationInfo(ticketApproval.liHdTicketApprovalHdTicketId, culture.LCID);

                    var email = new MailMessage();
                    if (this.helper.TryMailAddress(section.sHdSectionEmail) is { } sendingAs)
                        email.From = sendingAs;

                    // An invalid address or an address already in the batch skips this operator,
                    // and the first operator with a given address wins.
                    if (this.helper.TryMailAddress(person.sPersonEmail, person.sPerson) is { } mailTo && !messages.ContainsKey(mailTo.Address))
                    {
                        email.To.Add(mailTo);

                        email.Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);
                        

                        string body;

                        var htmlBody = helper.GetClearHtmlHead();
                        htmlBody += helper.GetHtmlFriendly(Localization.RequestWasAcceptedDot);
                        body = Localization.RequestWasAcceptedDot;
                        var attachments = new List<Attachment>();
                        // The comment section appears only for non-empty notes; pictures in the
                        // notes are collected under the approval item id.
                        if (notesTextFormat != null && notesTextFormat.Length > 0)
                        {
                            body += string.Format(Localization.BrBrCommentColonBrParam + " ", notesTextFormat);

                            htmlBody +=
                                "<span class=\"title_font\">" + helper.GetHtmlFriendly(Localization.BrBrCommentColonBr) +
                                "</span>";
                            var annotationHtml = ticketApprovalitem.ApprovalItemNotesHtml;
                            htmlBody = helper.InsertHtmlIncludingPictures(htmlBody, annotationHtml, notesTextFormat,
                                ticketApprovalItemId, ref attachments);
                        }

                        // Blank line pair separating the comment from the ticket table in the
                        // plain body.
                        body += Environment.NewLine + Environment.NewLine;
        
                        body += helper.GetTicketTable(moduleNotificationInfo, TicketField.AllFields, timeZone, culture.DateTimeFormat);
                        // The plain body ends with a ticket URL from helper, which the HTML body
                        // does not add.
                        body += helper.GetTicketUrl(ticketId);
                        htmlBody += helper.GetHtmlTicketTable(moduleNotificationInfo, TicketField.AllFields, timeZone, culture.DateTimeFormat);

                        // Quotes the requester's last message in both bodies when one exists.
                        if (lastProcessFromRequester != null)
                        {
                            body += Environment.NewLine;
                            var originalMessage = helper.GetOriginalMessage(lastProcessFromRequester, timeZone,
                                culture.DateTimeFormat, true, true, "");
                            body += originalMessage;

                            htmlBody += "<br />";
                            var originalMessageHtml = helper.GetOriginalMessageHtml(lastProcessFromRequester, timeZone, culture.DateTimeFormat, true, true, "");
                            // Only the body part of the quoted HTML is kept, so it can be nested
                            // inside this email's own HTML.
                            originalMessageHtml = Global.StringLib.ExtractBody(originalMessageHtml);
                            // Pictures in the quoted message are collected from the requester's
                            // act, not from the approval item.
                            htmlBody = helper.InsertHtmlIncludingPictures(htmlBody, originalMessageHtml,
                                originalMessage, lastProcessFromRequester.iActId, ref attachments);
                        }
                        htmlBody += "<br /><br /></td></tr></table></body></html>";
                        htmlBody = htmlBody.Replace("\r\n", "<br />");
                        // Passes the approval documents as files along with the bodies and the
                        // picture attachments.
                        helper.AddContentToEmail(ref email, body, htmlBody, attachments, files);
                        helper.AddXMimerexMessageIdHeader(ref email);
                        messages.Add(mailTo.Address, email);
                    }
                }
            }
            helper.SendEmails(messages);
        }
   
		/// <summary>
		/// Crops subject so that subject, ellipsis and " (tag)" fit within MessageLengthLimit. With
		/// a 10-character tag the budget is 150 - 10 - 3 = 137. A longer subject is trimmed to 134
		/// and gets "...", making 137 characters, and " (" + tag + ")" adds 13 more for exactly
		/// 150.
		/// </summary>
		private string CropAndAddTag(string subject, string requestTag)
		{
			var result = subject;
			var evaluatedLength = MessageLengthLimit - requestTag.Length - 3;
			if (result.Length > evaluatedLength)
			{
				// The extra 3 leaves room for the "..." appended next, while the 3 subtracted
				// above covers the space and parentheses around the tag.
				result = result.TrimToLength(evaluatedLength - 3);
				result += "...";
			}
			result += " (" + requestTag + ")";
			return result;
		}
	}
}
