/*
 * Changes a ticket's deadline and records the change, all inside a database transaction. The new
 * value is first compared with the stored one; an unchanged deadline returns 0 before anything is
 * written. Otherwise the deadline is set on the ticket, ticket-changed events are queued on both
 * the web-service and webhook contexts, and LogAct creates a localized act in the section's
 * language. MakeNotification then sends the deadline-change notification. The returned value is
 * the new act's id. Flags let a caller persist the ticket itself or turn off user notification.
 */
using static Mimerex.API.Common.Model.Database.ActOperation;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Context;
using Mimerex.API.Resources;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using Mimerex.Global;
using System;
using System.Data;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Service.Interfaces;

namespace Mimerex.API.SD.Service
{
	internal class ChangeDeadlineService : ServiceBase, IChangeDeadlineService
	{
		private readonly IDbContext dbContext;
		private readonly IWebServiceContext webServiceContext;
		private readonly ITicketRepository ticketRepository;
		private readonly ISectionService sectionService;
		private readonly ISectionRepository sectionRepository;
		private readonly IPersonRepository personRepository;
		private readonly ICurrentPersonService currentPersonService;
		private readonly IPropertyRepository propertyRepository;
		private readonly IActService actService;
		private readonly INotificationServiceFactory notificationServiceFactory;
		private readonly ITicketParticipantService ticketParticipantService;
		private readonly IWebhookContext webhookContext;
		private readonly ILocalizationRepository localizationRepository;

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="dbContext"></param>
		/// <param name="webServiceContext"></param>
		/// <param name="ticketRepository"></param>
		/// <param name="sectionService"></param>
		/// <param name="sectionRepository"></param>
		/// <param name="personRepository"></param>
		/// <param name="currentPersonService"></param>
		/// <param name="propertyRepository"></param>
		/// <param name="actService"></param>
		/// <param name="notificationServiceFactory"></param>
		/// <param name="ticketParticipantService"></param>
		/// <param name="localizationRepository"></param>
		public ChangeDeadlineService(IDbContext dbContext, IWebServiceContext webServiceContext,
			ITicketRepository ticketRepository, ISectionService sectionService, ISectionRepository sectionRepository,
			IPersonRepository personRepository, ICurrentPersonService currentPersonService, IPropertyRepository propertyRepository,
			IActService actService, INotificationServiceFactory notificationServiceFactory, ITicketParticipantService ticketParticipantService,
			IWebhookContext webhookContext, ILocalizationRepository localizationRepository)
		{
			this.webServiceContext = webServiceContext;
			this.dbContext = dbContext;
			this.ticketRepository = ticketRepository;
			this.sectionService = sectionService;
			this.sectionRepository = sectionRepository;
			this.personRepository = personRepository;
			this.currentPersonService = currentPersonService;
			this.propertyRepository = propertyRepository;
			this.actService = actService;
			this.notificationServiceFactory = notificationServiceFactory;
			this.ticketParticipantService = ticketParticipantService;
			this.webhookContext = webhookContext;
			this.localizationRepository = localizationRepository;
		}

		#region ChangeType

		protected enum ChangeTypes
		{
			/// <summary>
			/// Deadline wasn't changed.
			/// </summary>
			NotChanged = 0,

			/// <summary>
			/// Deadline was not set (it's null).
			/// </summary>
			Set = 1,

			/// <summary>
			/// Deadline was changed (both old and new deadline are not null).
			/// </summary>
			Changed = 2,

			/// <summary>
			/// Deadline was cancelled (it's not null).
			/// </summary>
			Cancelled = 3
		}

		#endregion

		/// <summary>
		/// Loads the ticket by id and throws ArgumentException when it does not exist. A null
		/// message is replaced by an empty HtmlTextModel, because LogAct reads message.HtmlText and
		/// MakeNotification reads message.Plaintext. The overload it calls opens its own scope
		/// inside this transaction.
		/// </summary>
		public int Change(int ticketId, DateTime? newDeadline, HtmlTextModel message, CostModel cost, Ticket.ChangeDeadlineFlags flags)
		{
			using var connectionScope = dbContext.GetScope();
			connectionScope.BeginTransaction();

			var ticket = ticketRepository.GetById(ticketId) ?? throw new ArgumentException("Ticket does not exist.");

			var res = Change(ticket, newDeadline, message ?? new HtmlTextModel(), cost, flags);

			connectionScope.CommitTransaction();

			return res;
		}

		/// <summary>
		/// Takes an already loaded ticket so that callers such as ChangeSlaService can reuse the
		/// same entity they are editing. Returns 0 for an unchanged deadline and the created act id
		/// otherwise.
		/// </summary>
		public int Change(tHdTicket ticket, DateTime? newDeadline, HtmlTextModel message, CostModel cost, Ticket.ChangeDeadlineFlags flags)
		{
			Log.Trace("{IHdTicketId} {NewDeadline} {Flags}", ticket.iHdTicketId, newDeadline, flags);

			using var connectionScope = dbContext.GetScope();
			connectionScope.BeginTransaction();

			// The old value is captured before the ticket is overwritten, because the notification
			// reports both the old and the new deadline.
			var originalDeadline = ticket.dHdTicketDeadline;
			var changeType = GetChangeType(ticket.dHdTicketDeadline, newDeadline);
			Log.Trace("DeadlineChange - ChangeType={0}", changeType);
			// Returns before any update, event or act, so an unchanged deadline leaves no trace.
			if (changeType == ChangeTypes.NotChanged)
				return 0;

			ticket.dHdTicketDeadline = newDeadline;

			// With DontUpdateTicket the new deadline is only set in memory and the caller must
			// persist it. Events, act and notification still happen.
			if (!flags.HasFlag(Ticket.ChangeDeadlineFlags.DontUpdateTicket))
				ticketRepository.Update(ticket);

			webServiceContext.Events.AddTicketChangedEvent(ticket, $"{nameof(tHdTicket)}.{nameof(tHdTicket.dHdTicketDeadline)}");
			webhookContext.Events.AddTicketChangedEvent(ticket, $"{nameof(tHdTicket)}.{nameof(tHdTicket.dHdTicketDeadline)}");

			// systemText comes back out of LogAct so that MakeNotification can remove that same
			// text from the act HTML.
			var act = LogAct(ticket, newDeadline, message, cost, changeType, out string systemText);

			MakeNotification(originalDeadline, newDeadline, act, message, flags, systemText);

			connectionScope.CommitTransaction();

			return act.iActId;
		}

		/// <summary>
		/// Builds the act text from localized resources in the section's language. The system
		/// sentence is prepended to the user's message, and the act is created visible to the
		/// requester with rights checks bypassed.
		/// </summary>
		protected tAct LogAct(tHdTicket ticket, DateTime? newDeadline, HtmlTextModel message, CostModel cost, ChangeTypes changeType, out string systemText)
		{
			Log.Trace("{NewDeadline}", newDeadline);

			var section = sectionRepository.GetById(ticket.liHdTicketHdSectionId);
			var language = sectionService.GetLanguage(section);

			systemText = string.Empty;
			string changeActionsText, systemTextConcrete;
			ActOperationId actOperationId;
			string newDeadlineString = string.Empty;
			if (newDeadline != null)
			{
				// The stored deadline is UTC and is shown in the section's time zone as short date
				// plus zero-padded hours and minutes. For example, local hour 9 and minute 5 give
				// "09:05" after the date.
				var newDeadlineLocal = newDeadline.Value.ConvertUtcDateToLocal(sectionService.GetTimeZoneWithFallback(section));
				newDeadlineString = string.Format("{0} {1}:{2}", newDeadlineLocal.ToShortDateString(), newDeadlineLocal.Hour.ToString("00"), newDeadlineLocal.Minute.ToString("00"));
			}
			// NotChanged falls to the default branch and yields null. Change never reaches it,
			// because it returns earlier for that case.
			switch (changeType)
			{
				case ChangeTypes.Set:
					changeActionsText = Localization.ResourceManager.GetString("DeadlineSet", language);
					systemTextConcrete = $"{Localization.ResourceManager.GetString("DeadlineSetOn", language)} {newDeadlineString}.";
					actOperationId = ActOperationId.DeadlineSet;
					break;
				case ChangeTypes.Changed:
					changeActionsText = Localization.ResourceManager.GetString("DeadlineChange", language);
					actOperationId = ActOperationId.DeadlineChange;
					systemTextConcrete = $"{Localization.ResourceManager.GetString("DeadlineChangedTo", language)} {newDeadlineString}.";
					break;
				case ChangeTypes.Cancelled:
					changeActionsText = Localization.ResourceManager.GetString("DeadlineCancelled", language);
					actOperationId = ActOperationId.DeadlineCancelled;
					systemTextConcrete = Localization.ResourceManager.GetString("DeadlineCancelledNotice", language);
					break;
				default:
					return null;
			}

			// Without a NotifyUserOnHdTicketDeadlineChanged email template for this section and
			// language, the act starts with the concrete deadline sentence and a "message for
			// applicant" heading. With a template, only the default style wrapper is prepended.
			if (localizationRepository.GetEmailTemplateBySectionAndKind(ticket.liHdTicketHdSectionId, "NotifyUserOnHdTicketDeadlineChanged", language.LCID) == null)
				systemText = $"{systemTextConcrete}<p>&nbsp;</p>{Localization.ResourceManager.GetString("MessageForApplicant", language)}:<br>".AddDefaultStyleTags(propertyRepository);
			else
				systemText = "".AddDefaultStyleTags(propertyRepository);
			// Reassigning the parameter does not affect the caller. MakeNotification still
			// receives the caller's original message.
			message = new HtmlTextModel(systemText.InsertAtStartToHtmlWithBody(message.HtmlText), message.Attachments);

			var actSettings = new ActCreateSettings()
			{
				Cost = cost,
				ActOperation = actOperationId,
				ShowToRequester = true,
				IgnoreRights = true
			};

			var applicant = personRepository.GetById(ticket.liHdTicketUserPersonId);

			var participants = ticketParticipantService.Get(ticket.iHdTicketId, false);

			if (!participants.Any())
			{
				// no need to send email twice to ticket applicant
				return actService.Create(ticket, changeActionsText, message, currentPersonService.Get(), applicant, tActKind.ActKind.Process, actSettings);
			}
			else
			{
				// When participants exist, the act has no single recipient person. Instead, the
				// applicant and every participant are put into ActTo, combined by Reduce with "; "
				// as separator.
				List<EmailModel> ActTo = new List<EmailModel>() { new EmailModel(applicant.sPersonEmail, applicant.sPerson) };
				foreach (var participant in participants)
					ActTo.Add(new EmailModel(participant.sPersonEmail, participant.sPerson));

				actSettings.ActTo = ActTo.Reduce("; ", item => (string)item);	// all ticket participans

				return actService.Create(ticket, changeActionsText, message, currentPersonService.Get(), null, tActKind.ActKind.Process, actSettings);
			}
		}

		/// <summary>
		/// Removes the system text from the act HTML, so the notification carries the user's part
		/// of the message. A null old or new deadline is passed as DateTime.MinValue; a
		/// cancellation, for example, sends MinValue as the new deadline. A notification service is
		/// always created, and DontNotifyUser only turns the user-notification argument to false.
		/// </summary>
		protected void MakeNotification(DateTime? oldDeadline, DateTime? newDeadline, tAct act, HtmlTextModel message, Ticket.ChangeDeadlineFlags flags, string systemText)
		{
			string actHtml = act.ActHtml ?? string.Empty;
			actHtml = string.IsNullOrEmpty(systemText) ? actHtml : actHtml.Replace(systemText, "");

			Log.Trace("{OldDeadline} {NewDeadline} {SystemText}", oldDeadline, newDeadline, systemText);

			var notificationService = notificationServiceFactory.Create();

			notificationService.NotifyOnTicketDeadlineChanged(act.iActId, oldDeadline ?? DateTime.MinValue, newDeadline ?? DateTime.MinValue,
				message.Plaintext, actHtml, !flags.HasFlag(Ticket.ChangeDeadlineFlags.DontNotifyUser));
		}

		/// <summary>
		/// Maps the old and new values to a change type. Both null, or both equal, gives
		/// NotChanged; old null and new set gives Set; old set and new null gives Cancelled; two
		/// different values give Changed. CompareTo compares ticks only, so two values with equal
		/// ticks but different Kind count as unchanged.
		/// </summary>
		protected ChangeTypes GetChangeType(DateTime? originalDeadline, DateTime? newDeadline)
		{
			ChangeTypes changeType;
			if (originalDeadline != null && newDeadline != null)
			{
				if (originalDeadline.Value.CompareTo(newDeadline.Value) == 0)
					changeType = ChangeTypes.NotChanged;
				else
					changeType = ChangeTypes.Changed;
			}
			else if (originalDeadline == null && newDeadline == null)
				changeType = ChangeTypes.NotChanged;
			else if (originalDeadline != null)
				changeType = ChangeTypes.Cancelled;
			else
				changeType = ChangeTypes.Set;

			Log.Debug("Deadline change type: {0}", changeType);
			return changeType;
		}
	}
}
