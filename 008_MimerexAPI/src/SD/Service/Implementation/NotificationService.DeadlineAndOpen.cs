/*
 * Sends email notifications when a ticket's deadline changes and when a closed ticket is opened
 * again, by its requester or by a solver. Each public method loads the act, its ticket, the
 * ticket's starting act and section from the repositories, and notifies the Teams service before
 * it checks whether SMTP sending is configured. It then builds one MailMessage per recipient in
 * that recipient's language and time zone. It first tries a configured template through
 * CustomNotification or ComposeCustomNotification, and falls back to localized text with a ticket
 * table. The deadline method hands on to the subscriber method. The open methods hand on to
 * NotifySubscribersOnTicketOpen, and the requester-open path also hands on to
 * NotifyMainSolversOnTicketOpen.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Context;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.Resources;
using Mimerex.API.SD.Utils;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository;
using Mimerex.API.SD.Repository.Implementation;
using Mimerex.API.Utils;
using HtmlAgilityPack;
using Microsoft.Extensions.DependencyInjection;
using Rebex.Mail;
using Rebex.Mime.Headers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Attachment = Mimerex.API.Common.Model.Attachment;

namespace Mimerex.API.SD.Service.Implementation
{
	public partial class NotificationService : ServiceBase, INotificationService
	{
		/// <summary>
		/// newDeadline and oldDeadline use DateTime.MinValue to mean "no deadline". A new value of
		/// MinValue selects the "canceled" text, an old value of MinValue selects the "will be
		/// solved until" text, and any other pair selects the "changed to" text. A missing act,
		/// ticket or starting act throws ArgumentException. When the act has no ticket id, the
		/// lookup uses 0, which throws only if the repository returns null.
		/// </summary>
		public void NotifyOnTicketDeadlineChanged(int actId, DateTime oldDeadline, DateTime newDeadline, string message, string htmlMessage, bool notifyRequester = true)
		{
			Log.Trace("{ActId} {OldDeadline} {NewDeadline} {Message}", actId, oldDeadline, newDeadline, message);

			tAct act = actRepository.GetById(actId) ?? throw new ArgumentException(Localization.ActDoesNotExist, nameof(actId));
			tHdTicket ticket = ticketRepository.GetById(act.liActHdTicketId ?? 0)
				?? throw new ArgumentException(Localization.TicketDoesNotExist);
			tAct startingAct = actRepository.GetById(ticket.liHdTicketStartingActId ?? 0)
				?? throw new ArgumentException(Localization.ActDoesNotExist);
			tHdSection section = sectionRepository.GetById(ticket.liHdTicketHdSectionId);
			tPerson requester = personRepository.GetById(ticket.liHdTicketUserPersonId);
			IEnumerable<PersonWithSectionSettings> ticketParticipants = ticketParticipantRepository.GetWithSectionSettings(ticket.iHdTicketId);
			vHdSectionPerson sectionPerson = sectionRepository.GetSettingsForPerson(ticket.liHdTicketHdSectionId, ticket.liHdTicketUserPersonId);

			// Teams is notified before any email check, so Teams still receives the change when
			// SMTP is not configured.
			teamsNotificationService.NotifyOnTicketDeadlineChanged(actId, ticket, newDeadline, sectionPerson, notifyRequester);

			Dictionary<string, MailMessage> mailMessages = new Dictionary<string, MailMessage>();

			// The email branch runs only when the caller asks for the requester to be told and the
			// requester's section settings opt in. Otherwise the else branch still renders the
			// template to update the act.
			if (notifyRequester && sectionPerson != null && sectionPerson.bHdSectionPersonNotifyUserOnHdTicketDeadlineChanged)
			{
				// This early return also skips sending, the act HTML update and the subscriber
				// notification at the end of the method.
				if (!smtpService.IsSendingEmailsConfigured())
					return;

				string timeZone = personService.GetTimeZoneWithFallback(requester);
				var culture = personService.GetLanguage(requester);
				// The using declaration keeps the requester's language on the thread until this
				// branch ends, so Localization strings and date formats resolve in that language.
				using var oldCulture = culture.ChangeThreadLanguageTemporarily();

				MailMessage msg = new MailMessage();
				// A missing profile value becomes -1, so only an explicit 0 stops email to the
				// requester.
				var notificationByEmail = profileValueService.Get(requester.iPersonId, "Software\\RALLAREX\\Service Desk\\SendNotificationByEmail")?.IntValue ?? -1;

				// From is set only when the section email parses as an address; otherwise the
				// message keeps no sender.
				if (helper.TryMailAddress(section.sHdSectionEmail, null) is MailAddress fromMailAddress)
					msg.From = fromMailAddress;

				bool requesterNotified = false;
				// A disabled account or an opt-out skips building the requester mail, which leaves
				// requesterNotified false.
				if (!requester.bPersonAccountDisabled && notificationByEmail != 0)
				{
					// An address that TryMailAddress cannot parse gives null, so the requester is
					// skipped and the fallback after this block runs instead.
					if (helper.TryMailAddress(requester.PersonEmail, requester.sPerson) is MailAddress toMailAddress && !mailMessages.ContainsKey(toMailAddress.Address))
					{
						msg.To.Add(toMailAddress);
						if (requester.iPersonId == ticket.liHdTicketUserPersonId)
						{
							// Participants whose own section settings ask for deadline notices are
							// added as extra To recipients on the requester's message. They
							// therefore receive it in the requester's language and time zone.
							foreach (var participant in ticketParticipants.Where(rps => rps.Settings.bHdSectionPersonNotifyUserOnHdTicketDeadlineChanged))
							{
								var address = helper.TryMailAddress(participant.PersonEmail, participant.Person.sPerson);
								if (address is not null)
									msg.To.Add(address);
							}
						}

						var attachments = new List<Attachment>();
						var model = ticketRepository.GetNotificationInfo(ticket.iHdTicketId, culture.LCID);
						// CustomNotification returns true and fills subject and both bodies when a
						// template named NotifyUserOnHdTicketDeadlineChanged applies. A null
						// message becomes "" before it is passed.
						if (CustomNotification(model, startingAct, startingAct, ticket, culture, "NotifyUserOnHdTicketDeadlineChanged", message ?? "", htmlMessage ?? "",
							out string subject, out string plainBody, out string htmlBody, out bool feedbackReplaced, out _, timeZone: timeZone))
						{
							// The rendered template HTML and subject are stored on the act before
							// feedback placeholders are processed and pictures are encoded.
							UpdateDueDateOriginalActHtml(act, htmlBody, subject);

							LinkedResource stars = null, thumbs = null;
							(stars, thumbs) = helper.SatisfactionFeedbackHelper();
							helper.ProcessFeedback(ticket.iHdTicketId, ref plainBody, ref htmlBody, out feedbackReplaced, stars.ContentId.Id, thumbs.ContentId.Id);

							msg.Subject = subject;
							// The subject is cropped to MessageLengthLimit characters. For a limit
							// of 10, a 15-character subject keeps its first 10 characters, and a
							// subject of 10 or fewer is unchanged.
							msg.Subject = (msg.Subject.Length > MessageLengthLimit) ? msg.Subject.Remove(MessageLengthLimit) : msg.Subject;
							string plainBodyToUse = plainBody;
							string htmlBodyToUse = htmlBody;
							// EncodeEmbeddedPictures rewrites the HTML and adds the pictures it
							// finds to attachments. GetHtmlEnd then closes the document.
							htmlBodyToUse = helper.EncodeEmbeddedPictures(ref htmlBodyToUse, ref attachments);
							htmlBodyToUse += helper.GetHtmlEnd();

							helper.AddContentToEmail(ref msg, plainBodyToUse, htmlBodyToUse, attachments);
							helper.AddXMimerexMessageIdHeader(ref msg);

							// Without a replaced feedback placeholder, or with an empty HTML body,
							// the stars and thumbs images are left out of the message.
							if (!string.IsNullOrEmpty(htmlBodyToUse) && feedbackReplaced)
							{
								msg.Resources.Add(stars);
								msg.Resources.Add(thumbs);
							}
						}
						else
						{
							// The cancel case is tested first, so a call where both deadlines are
							// MinValue still produces the "canceled" text.
							if (newDeadline == DateTime.MinValue)
							{
								msg.Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);
								plainBody = Localization.DeadlineOfYourRequestWasCanceledDot;
								plainBody += string.Format(Localization.BrBrMessageColonBrParam + " ", message);
								plainBody += Environment.NewLine;
								plainBody += Environment.NewLine;
								// The plain table lists only the fields the section shows to
								// users.
								plainBody += helper.GetTicketTable(model, 
									helper.GetTicketFields(section.sHdSectionUserShowFields), timeZone, culture.DateTimeFormat);
								plainBody += helper.GetTicketUrl(ticket.iHdTicketId);

								htmlBody = helper.GetClearHtmlHead();
								htmlBody += helper.GetHtmlFriendly(Localization.DeadlineOfYourRequestWasCanceledDot);
								htmlBody += "<span class=\"title_font\">" + helper.GetHtmlFriendly(Localization.BrBrMessageColonBr) + "</span>";
								// InsertHtmlIncludingPictures appends htmlMessage (with message
								// passed alongside) to the body and may add picture attachments
								// through the ref list.
								htmlBody = helper.InsertHtmlIncludingPictures(htmlBody, htmlMessage, message, actId, ref attachments);
								htmlBody += helper.GetHtmlTicketTable(model, helper.GetTicketFields(section.sHdSectionUserShowFields), timeZone, culture.DateTimeFormat);
							}
							else if (oldDeadline == DateTime.MinValue)
							{
								msg.Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);
								// newDeadline is treated as UTC and converted into the requester's
								// time zone before formatting. A deadline stored as 08:00 UTC
								// therefore shows as 10:00 for a requester two hours ahead.
								string newDeadlineString = newDeadline.ConvertUtcDateToLocal(timeZone).ToStringWithTimeZone(timeZone, culture.DateTimeFormat);
								plainBody = string.Format(Localization.YourRequestWillBeSolvedUntilParamDot + " ", newDeadlineString);
								plainBody += string.Format(Localization.BrBrMessageColonBrParam + " ", message);
								plainBody += Environment.NewLine;
								plainBody += Environment.NewLine;
								plainBody += helper.GetTicketTable(model, 
									helper.GetTicketFields(section.sHdSectionUserShowFields), timeZone, culture.DateTimeFormat);
								plainBody += helper.GetTicketUrl(ticket.iHdTicketId);

								htmlBody = helper.GetClearHtmlHead();
								htmlBody += helper.GetHtmlFriendly(string.Format(Localization.YourRequestWillBeSolvedUntilParamDot + " ", newDeadlineString));
								htmlBody += "<span class=\"title_font\">" + helper.GetHtmlFriendly(Localization.BrBrMessageColonBr) + "</span>";
								htmlBody = helper.InsertHtmlIncludingPictures(htmlBody, htmlMessage, message, actId, ref attachments);
								htmlBody += helper.GetHtmlTicketTable(model, helper.GetTicketFields(section.sHdSectionUserShowFields), timeZone, culture.DateTimeFormat);
							}
							else
							{
								msg.Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);
								string newDeadlineString = newDeadline.ConvertUtcDateToLocal(timeZone).ToStringWithTimeZone(timeZone, culture.DateTimeFormat);
								plainBody = string.Format(Localization.DeadlineOfYourRequestWasChangedToParamDot + " ", newDeadlineString);
								plainBody += string.Format(Localization.BrBrMessageColonBrParam + " ", message);
								plainBody += Environment.NewLine;
								plainBody += Environment.NewLine;
								plainBody += helper.GetTicketTable(model, 
									helper.GetTicketFields(section.sHdSectionUserShowFields), timeZone, culture.DateTimeFormat);
								plainBody += helper.GetTicketUrl(ticket.iHdTicketId);

								htmlBody = helper.GetClearHtmlHead();
								htmlBody += helper.GetHtmlFriendly(string.Format(Localization.DeadlineOfYourRequestWasChangedToParamDot + " ", newDeadlineString));
								htmlBody += "<span class=\"title_font\">" + helper.GetHtmlFriendly(Localization.BrBrMessageColonBr) + "</span>";
								htmlBody = helper.InsertHtmlIncludingPictures(htmlBody, htmlMessage, message, actId, ref attachments);
								htmlBody += helper.GetHtmlTicketTable(model, helper.GetTicketFields(section.sHdSectionUserShowFields), timeZone, culture.DateTimeFormat);
							}
							// This closing markup follows all three variants. Replacing CRLF with
							// <br /> afterwards turns line breaks anywhere in the body into HTML
							// breaks.
							htmlBody += "<br /><br /></td></tr></table></body></html>";
							htmlBody = htmlBody.Replace("\r\n", "<br />");

							helper.AddContentToEmail(ref msg, plainBody, htmlBody, attachments);
							helper.AddXMimerexMessageIdHeader(ref msg);
						}

						// The dictionary is keyed by address. Add throws on a duplicate key, which
						// the ContainsKey test above prevents.
						mailMessages.Add(toMailAddress.Address, msg);
						requesterNotified = true;
					}
				}

				// When no requester mail was built, the template is still rendered with
				// companyConfig set, only to update the act's HTML; nothing is sent to the
				// requester.
				if (!requesterNotified)
				{
					using var requesterCulture = culture.ChangeThreadLanguageTemporarily();
					var model = ticketRepository.GetNotificationInfo(ticket.iHdTicketId, culture.LCID);
					if (CustomNotification(model, startingAct, startingAct, ticket, culture, "NotifyUserOnHdTicketDeadlineChanged", message ?? "", htmlMessage ?? "",
						out string subject, out string plainBody, out string htmlBody, out bool feedbackReplaced, out _, timeZone: timeZone, companyConfig: true))
					{
						UpdateDueDateOriginalActHtml(act, htmlBody, subject);
					}
				}
			}
			else
			{
				// This branch runs when the requester is not to be notified or has no opt-in
				// setting. It renders the template in the requester's language only to update the
				// act.
				string timeZone = personService.GetTimeZoneWithFallback(requester);
				var culture = personService.GetLanguage(requester);
				using var oldCulture = culture.ChangeThreadLanguageTemporarily();

				var model = ticketRepository.GetNotificationInfo(ticket.iHdTicketId, culture.LCID);
				if (CustomNotification(model, startingAct, startingAct, ticket, culture, "NotifyUserOnHdTicketDeadlineChanged", message ?? "", htmlMessage ?? "",
					out string subject, out string plainBody, out string htmlBody, out bool feedbackReplaced, out _, timeZone: timeZone, companyConfig: true))
				{
					UpdateDueDateOriginalActHtml(act, htmlBody, subject);
				}
			}

			// This check is also reached from the else branch above. When SMTP is not configured,
			// neither the collected mail nor the subscriber notice goes out.
			if (!smtpService.IsSendingEmailsConfigured())
				return;

			helper.SendEmails(mailMessages);
			// The subscriber method loads the act again and notifies Teams subscribers again,
			// separately from the requester path.
			NotifySubscribersOnTicketDeadlineChanged(actId, newDeadline, message, htmlMessage);
		}
		
		/// <summary>
		/// Sends one message per subscriber of the act, each in that subscriber's locale and time
		/// zone and each with a link to cancel further notices. Teams subscribers are notified even
		/// when SMTP is off. The first subscriber with a given address wins, and later ones with
		/// the same address are skipped.
		/// </summary>
		public void NotifySubscribersOnTicketDeadlineChanged(int actId, DateTime newDeadline, string message, string htmlMessage)
		{
			Log.Trace("{ActId} {NewDeadline} {Message}", actId, newDeadline, message);

			tAct act = actRepository.GetById(actId) ?? throw new ArgumentException(Localization.ActDoesNotExist, nameof(actId));
			tHdTicket ticket = ticketRepository.GetById(act.liActHdTicketId ?? 0)
				?? throw new ArgumentException(Localization.TicketDoesNotExist);

			teamsNotificationService.NotifySubscribersOnTicketDeadlineChanged(actId, ticket, newDeadline);

			if (!smtpService.IsSendingEmailsConfigured())
				return;

			tAct startingAct = actRepository.GetById(ticket.liHdTicketStartingActId ?? 0)
				?? throw new ArgumentException(Localization.ActDoesNotExist);
			tHdSection section = sectionRepository.GetById(ticket.liHdTicketHdSectionId);
			IEnumerable<tPerson> subscribers = subscriberRepository.GetForAct(actId);
			Dictionary<string, MailMessage> mailMessages = new Dictionary<string, MailMessage>();
			foreach (var subscriber in subscribers)
			{
				string timeZone = personService.GetTimeZoneWithFallback(subscriber);
				var culture = helper.GetCultureInfo(subscriber.iPersonLocaleId);
				// Declared inside the loop, so the thread language is restored at the end of each
				// subscriber's iteration.
				using var oldCulture = culture.ChangeThreadLanguageTemporarily();

				MailMessage msg = new MailMessage();
				if (helper.TryMailAddress(section.sHdSectionEmail, null) is MailAddress toSectionMailAddress)
					msg.From = toSectionMailAddress;

				if (helper.TryMailAddress(subscriber.PersonEmail, subscriber.sPerson) is MailAddress toPersonMailAddress && !mailMessages.ContainsKey(toPersonMailAddress.Address))
				{
					msg.To.Add(toPersonMailAddress);
					var plainBody = "";
					var htmlBody = "";
					// The final argument selects the variant: false for the link used in the HTML
					// body, true for the one used in the plain body.
					string htmlCancelNotificationsLink = helper.CreateCancelNotificationsLink(subscriber.iPersonId, ticket.iHdTicketId, false);
					string plainCancelNotificationsLink = helper.CreateCancelNotificationsLink(subscriber.iPersonId, ticket.iHdTicketId, true);

					var attachments = new List<Attachment>();
					var model = ticketRepository.GetNotificationInfo(ticket.iHdTicketId, culture.LCID);
					if (CustomNotification(model, startingAct, startingAct, ticket, culture, "NotifyUserOnHdTicketDeadlineChanged", message ?? "", htmlMessage ?? "",
						out string cSubject, out string cPlainBody, out string cHtmlBody, out bool feedbackReplaced, out _, timeZone: timeZone, companyConfig: true))
					{
						msg.Subject = cSubject;
						msg.Subject = (msg.Subject.Length > MessageLengthLimit) ? msg.Subject.Remove(MessageLengthLimit) : msg.Subject;
						plainBody = cPlainBody;
						plainBody = plainBody + "\n\n" + string.Format(Localization.SubscribeWhyAmIGettingThis, plainCancelNotificationsLink);
						htmlBody = cHtmlBody;
						htmlBody = htmlBody + "<br /><hr noshade class=\"quoted_message_line\"><i>" + string.Format(Localization.SubscribeWhyAmIGettingThis, htmlCancelNotificationsLink) + "</i>";
						htmlBody = helper.EncodeEmbeddedPictures(ref htmlBody, ref attachments);
						htmlBody += helper.GetHtmlEnd();
						helper.AddContentToEmail(ref msg, plainBody, htmlBody, attachments);
						helper.AddXMimerexMessageIdHeader(ref msg);
					}
					else
					{
						msg.Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);
						// The formatted deadline is computed even for the cancel case, but only
						// the "changed" text uses it.
						string newDeadlineString = newDeadline.ConvertUtcDateToLocal(timeZone).ToStringWithTimeZone(timeZone, culture.DateTimeFormat);
						if (newDeadline == DateTime.MinValue)
						{
							plainBody += string.Format(Localization.SubscribeTicketDeadlineWasCancelled, ticket.sHdTicketMessageTag);
						}
						else
						{
							plainBody += string.Format(Localization.SubscribeTicketDeadlineWasChanged, ticket.sHdTicketMessageTag, newDeadlineString);
						}

						// The plain body uses BrBrMessageColonBr as a format string with the
						// message.
						plainBody += string.Format(Localization.BrBrMessageColonBr, (message ?? ""));
						plainBody += helper.GetTicketTable(model,
							helper.GetTicketFields(section.sHdSectionUserShowFields), timeZone, culture.DateTimeFormat);
						plainBody += string.Format(Localization.SubscribeWhyAmIGettingThis, plainCancelNotificationsLink);

						htmlBody = helper.GetClearHtmlHead();
						if (newDeadline == DateTime.MinValue)
						{
							htmlBody += helper.GetHtmlFriendly(string.Format(Localization.SubscribeTicketDeadlineWasCancelled, ticket.sHdTicketMessageTag));
						}
						else
						{
							htmlBody += helper.GetHtmlFriendly(string.Format(Localization.SubscribeTicketDeadlineWasChanged, ticket.sHdTicketMessageTag, newDeadlineString));
						}

						htmlBody = htmlBody + "<span class=\"title_font\">" + helper.GetHtmlFriendly(Localization.BrBrMessageColonBr) + "</span>";
						htmlBody = helper.InsertHtmlIncludingPictures(htmlBody, htmlMessage, message ?? "", actId, ref attachments);
						// The HTML table lists all fields, while the plain table above lists only
						// the section's user-visible fields.
						htmlBody += helper.GetHtmlTicketTable(model,
							TicketField.AllFields, timeZone, culture.DateTimeFormat);
						htmlBody += "<br /><hr noshade class=\"quoted_message_line\"><i>";
						htmlBody += string.Format(Localization.SubscribeWhyAmIGettingThis, htmlCancelNotificationsLink);
						htmlBody += "</i><br /><br /></td></tr></table></body></html>";
						htmlBody = htmlBody.Replace("\r\n", "<br />");

						helper.AddContentToEmail(ref msg, plainBody, htmlBody, attachments);
						helper.AddXMimerexMessageIdHeader(ref msg);
					}

					mailMessages.Add(toPersonMailAddress.Address, msg);
				}
			}

			helper.SendEmails(mailMessages);
		}
		
		/// <summary>
		/// Sends one shared message to the solvers or operators whose section setting asks for a
		/// notice when the requester opens a ticket. Subscribers are then notified only when
		/// sendToSubscribers is true, and the main solvers only when the assigned solver is out of
		/// office. When SMTP is off, the method returns after Teams, and neither follow-up runs.
		/// </summary>
		public void NotifyOnTicketUserOpen(int actId, string message, string htmlMessage, bool sendToSubscribers)
		{
			Log.Trace("{ActId} {Message} {SendToSubscribers}", actId, message, sendToSubscribers);

			tAct act = actRepository.GetById(actId) ?? throw new ArgumentException(Localization.ActDoesNotExist, nameof(actId));
			tHdTicket ticket = ticketRepository.GetById(act.liActHdTicketId ?? 0)
				?? throw new ArgumentException(Localization.TicketDoesNotExist);

			teamsNotificationService.NotifyOnTicketUserOpen(actId, ticket, sendToSubscribers);

			if (!smtpService.IsSendingEmailsConfigured())
				return;

			tAct startingAct = actRepository.GetById(ticket.liHdTicketStartingActId ?? 0)
				?? throw new ArgumentException(Localization.ActDoesNotExist);
			tHdSection section = sectionRepository.GetById(ticket.liHdTicketHdSectionId);
			// The filter string selects people whose section setting enables open notices for
			// solvers.
			IEnumerable<tPerson> solvers = ticketService.GetTicketSolverOrOperators("bHdSectionPersonNotifySolverOnHdTicketOpen = 1", actId, false);

			// With no HTML message given, the act's own HTML content is used instead. This
			// replacement also flows into the subscriber and main-solver notices.
			if (string.IsNullOrEmpty(htmlMessage))
				htmlMessage = helper.GetHtmlContent(act.ActHtml);

			// solver is the assigned solver and is null when the ticket has none.
			tPerson solver = (ticket.liHdTicketSolverPersonId.HasValue) ? personRepository.GetById(ticket.liHdTicketSolverPersonId.Value) : null;

			if (solvers.Any())
			{
				MailMessage msg = new MailMessage();
				var solverFirst = solvers.First();
				MailAddress fromMailAddress = helper.TryMailAddress(section.sHdSectionEmail, null);
				if (fromMailAddress is not null)
					msg.From = fromMailAddress;

				// GetRecipients fills the recipients of msg from the solver list and reports
				// useBcc. The ticket tables below receive useBcc negated as their last argument.
				helper.GetRecipients(solvers, fromMailAddress, ref msg, out bool useBcc);
			
				var attachments = new List<Attachment>();
				// With no To recipient, no solver email is sent, but the subscriber and
				// out-of-office steps below still run.
				if (msg.To.Count > 0)
				{
					CultureInfo culture;
					string timeZone;
					// When the ticket has an assigned solver, the language and time zone come from
					// the first entry of the solver list, which is not necessarily the assigned
					// solver. Otherwise the section's default language and time zone are used.
					if (solver != null)
					{
						culture = helper.GetCultureInfo(solverFirst.iPersonLocaleId);
						timeZone = personService.GetTimeZoneWithFallback(solverFirst);
					}
					else
					{
						culture = helper.GetCultureInfo(section.DefaultLanguageId);
						timeZone = sectionService.GetTimeZoneWithFallback(section);
					}

					using (culture.ChangeThreadLanguageTemporarily())
					{
						var model = ticketRepository.GetNotificationInfo(ticket.iHdTicketId, culture.LCID);
						// ComposeCustomNotification fills msg through ref when the
						// NotifySolverOnHdTicketOpen template applies. A false result builds the
						// fallback text.
						if (!ComposeCustomNotification(ref msg, "NotifySolverOnHdTicketOpen", message ?? "", htmlMessage ?? "", act, culture, model, ticket, startingAct, timeZone))
						{
							string plainAllFields = helper.GetTicketTable(model, 
								TicketField.AllFields, timeZone, culture.DateTimeFormat, !useBcc);
							string htmlAllFields = helper.GetHtmlTicketTable(model, 
								TicketField.AllFields, timeZone, culture.DateTimeFormat, !useBcc);

							msg.Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);
							string plainBody = Localization.TheRequestWasOpenedByApplicantDot;
							plainBody += string.Format(Localization.BrBrReasonColonBrParamBrBr, message);
							plainBody += Environment.NewLine;
							plainBody += plainAllFields;
							plainBody += helper.GetTicketUrl(ticket.iHdTicketId);

							string htmlBody = helper.GetClearHtmlHead();
							htmlBody += helper.GetHtmlFriendly(Localization.TheRequestWasOpenedByApplicantDot);
							htmlBody = htmlBody + "<span class=\"title_font\">" + helper.GetHtmlFriendly(Localization.BrBrReasonColonBrBrBr) + "</span>";
							htmlBody = helper.InsertHtmlIncludingPictures(htmlBody, htmlMessage, message, actId, ref attachments);
							htmlBody += htmlAllFields;
							htmlBody += "<br /><br /></td></tr></table></body></html>";
							htmlBody = htmlBody.Replace("\r\n", "<br />");

							helper.AddContentToEmail(ref msg, plainBody, htmlBody, attachments);
							helper.AddXMimerexMessageIdHeader(ref msg);
						}
					}

					// One message for all solvers, sent directly instead of through a dictionary.
					helper.SendEmail(msg);
				}
			}

			if (sendToSubscribers)
				NotifySubscribersOnTicketOpen(actId, message, htmlMessage);

			if (solver != null && solver.IsOutOfOffice)
				NotifyMainSolversOnTicketOpen(act, startingAct, ticket, section, message, htmlMessage);
		}
		
		/// <summary>
		/// Notifies the requester, and participants who opted in, that a solver opened the ticket
		/// again. It then always notifies subscribers, unless SMTP is not configured, in which case
		/// the method returns right after Teams. Unlike the deadline method, it updates no act
		/// HTML.
		/// </summary>
		public void NotifyOnTicketSolverOpen(int actId, string message, string htmlMessage)
		{
			Log.Trace("{ActId} {Message}", actId, message);

			tAct act = actRepository.GetById(actId) ?? throw new ArgumentException(Localization.ActDoesNotExist, nameof(actId));
			tHdTicket ticket = ticketRepository.GetById(act.liActHdTicketId ?? 0)
				?? throw new ArgumentException(Localization.TicketDoesNotExist);
			tAct startingAct = actRepository.GetById(ticket.liHdTicketStartingActId ?? 0)
				?? throw new ArgumentException(Localization.ActDoesNotExist);
			tHdSection section = sectionRepository.GetById(ticket.liHdTicketHdSectionId);
			IEnumerable<PersonWithSectionSettings> ticketParticipants = ticketParticipantRepository.GetWithSectionSettings(ticket.iHdTicketId);
			tPerson requester = personRepository.GetById(ticket.liHdTicketUserPersonId);
			vHdSectionPerson sectionPerson = sectionRepository.GetSettingsForPerson(ticket.liHdTicketHdSectionId, ticket.liHdTicketUserPersonId);

			teamsNotificationService.NotifyOnTicketSolverOpen(ticket, actId, sectionPerson);

			if (!smtpService.IsSendingEmailsConfigured())
				return;

			Dictionary<string, MailMessage> mailMessages = new Dictionary<string, MailMessage>();
			// Only the requester's section setting for solver-open decides whether any requester
			// mail is built.
			if (sectionPerson != null && sectionPerson.bHdSectionPersonNotifyUserOnHdTicketSolverOpen)
			{
				string timeZone = personService.GetTimeZoneWithFallback(requester);
				var culture = helper.GetCultureInfo(requester.iPersonLocaleId);
				using var oldCulture = culture.ChangeThreadLanguageTemporarily();

				MailMessage msg = new MailMessage();
				// As in the deadline path, a missing profile value becomes -1, so only 0 opts out.
				var notificationByEmail = profileValueService.Get(requester.iPersonId, "Software\\RALLAREX\\Service Desk\\SendNotificationByEmail")?.IntValue
					?? -1;

				if (helper.TryMailAddress(section.sHdSectionEmail, null) is MailAddress fromMailAddress)
					msg.From = fromMailAddress;

				if (!requester.bPersonAccountDisabled && notificationByEmail != 0)
				{
					if (helper.TryMailAddress(requester.PersonEmail, requester.sPerson) is MailAddress toMailAddress && !mailMessages.ContainsKey(toMailAddress.Address))
					{
						msg.To.Add(toMailAddress);

						if (requester.iPersonId == ticket.liHdTicketUserPersonId)
						{
							// Participants are filtered by their own solver-open setting and share
							// the requester's message.
							foreach (var participant in ticketParticipants.Where(rps => rps.Settings.bHdSectionPersonNotifyUserOnHdTicketSolverOpen))
							{
								var address = helper.TryMailAddress(participant.PersonEmail, participant.Person.sPerson);
								if (address is not null)
									msg.To.Add(address);
							}
						}

						var attachments = new List<Attachment>();
						LinkedResource stars = null;
						LinkedResource thumbs = null;
						bool feedbackReplaced = false;
						(stars, thumbs) = helper.SatisfactionFeedbackHelper();

						var model = ticketRepository.GetNotificationInfo(ticket.iHdTicketId, culture.LCID);
						// replacedOpenTicketLink is received but not read here. The template is
						// rendered with companyConfig set.
						if (CustomNotification(model, startingAct, startingAct, ticket, culture, "NotifyUserOnHdTicketSolverOpen", message ?? "", htmlMessage ?? "",
							out string subject, out string plainBody, out string htmlBody, out feedbackReplaced, out bool replacedOpenTicketLink, timeZone: timeZone, stars: stars.ContentId.Id, thumbs: thumbs.ContentId.Id, companyConfig: true))
						{
							msg.Subject = subject;
							msg.Subject = (msg.Subject.Length > MessageLengthLimit) ? msg.Subject.Remove(MessageLengthLimit) : msg.Subject;
							string plainBodyToUse = plainBody;
							string htmlBodyToUse = htmlBody;
							htmlBodyToUse = helper.EncodeEmbeddedPictures(ref htmlBodyToUse, ref attachments);
							htmlBodyToUse += helper.GetHtmlEnd();

							helper.AddContentToEmail(ref msg, plainBodyToUse, htmlBodyToUse, attachments);

							if (!string.IsNullOrEmpty(htmlBodyToUse) && feedbackReplaced)
							{
								msg.Resources.Add(stars);
								msg.Resources.Add(thumbs);
							}
						}
						else
						{
							msg.Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);
							plainBody = Localization.YourRequestWasOpenDot;
							plainBody += string.Format(Localization.BrBrReasonColonBrParamBrBr, message);
							plainBody += Environment.NewLine;
							plainBody += helper.GetTicketTable(model, 
								helper.GetTicketFields(section.sHdSectionUserShowFields), timeZone, culture.DateTimeFormat);
							plainBody += helper.GetTicketUrl(ticket.iHdTicketId);

							htmlBody = helper.GetClearHtmlHead();
							htmlBody += helper.GetHtmlFriendly(Localization.YourRequestWasOpenDot);
							htmlBody = htmlBody + "<span class=\"title_font\">" + helper.GetHtmlFriendly(Localization.BrBrReasonColonBrBrBr) + "</span>";
							htmlBody = helper.InsertHtmlIncludingPictures(htmlBody, htmlMessage, message, actId, ref attachments);
							htmlBody += helper.GetHtmlTicketTable(model, helper.GetTicketFields(section.sHdSectionUserShowFields), timeZone, culture.DateTimeFormat);
							htmlBody += "<br /><br /></td></tr></table></body></html>";
							htmlBody = htmlBody.Replace("\r\n", "<br />");

							// Only the fallback path calls SetAttachments with the act id, before
							// the body content is added.
							helper.SetAttachments(msg, actId);

							helper.AddContentToEmail(ref msg, plainBody, htmlBody, attachments);
							helper.AddXMimerexMessageIdHeader(ref msg);
						}

						mailMessages.Add(toMailAddress.Address, msg);
					}
				}
			}

			// The dictionary holds at most the requester's message and may be empty.
			helper.SendEmails(mailMessages);

			// Subscribers are notified whether or not the requester received mail.
			NotifySubscribersOnTicketOpen(actId, message, htmlMessage);
		}

	}
}
