/*
 * Switches a ticket to another SLA inside one database transaction and, when the deadline still
 * follows the old SLA, rebuilds it from the ticket's start time. Change loads and validates the
 * ticket, the target SLA and the people's rights, sets the new SLA id, raises changed events for
 * web service and webhook subscribers, and then calls ChangeDeadline. ChangeDeadline decides
 * whether the deadline is rebuilt and passes any new one to the deadline service. Its boolean
 * result tells Change whether to update the ticket row itself, after which Change writes the
 * history entry, recalculates the next-action deadline and approval alerts, and commits.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Context;
using Mimerex.API.Resources;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using Dapper.Contrib.Extensions;
using System;
using System.Globalization;
using System.Text;

namespace Mimerex.API.SD.Service
{
	/// <summary>
	/// Service for changing ticket SLA.
	/// </summary>
	class ChangeSlaService : Common.Service.ServiceBase, IChangeSlaService
	{
		// the number of minutes that is considered tolerance for deadline comparison
		private const double DeadlineToleranceMinutes = 5;

		private readonly IDbContext dbContext;
		private readonly IWebServiceContext webServiceContext;
		private readonly IChangeDeadlineService deadlineService;
		private readonly ISectionService sectionService;

		private readonly ITicketRepository ticketRepository;
		private readonly ISlaRepository slaRepository;
		private readonly ISectionRepository sectionRepository;
		private readonly ICurrentPersonService currentPersonService;
		/// <summary>
		/// Passed to AddHoursInOpeningHours so that the deadline and reaction hours are counted
		/// within the SLA's opening hours.
		/// </summary>
		private readonly ISlaDeadlineRepository dbFunctionsRepository;
		private readonly IPropertyRepository propertyRepository;
		private readonly ITicketChangeService ticketChangeService;
		private readonly ITicketAlertRepository ticketAlertRepository;
		private readonly IWebhookContext webhookContext;
		private readonly IPersonRepository personRepository;

		public ChangeSlaService(
			IDbContext dbContext,
			IWebServiceContext webServiceContext,
			IChangeDeadlineService deadlineService,
			ISectionService sectionService,
			ITicketRepository ticketRepository,
			ISlaRepository slaRepository,
			ISectionRepository sectionRepository,
			ICurrentPersonService currentPersonService,
			ISlaDeadlineRepository dbFunctionsRepository,
			IPropertyRepository propertyRepository,
			ITicketChangeService ticketChangeService,
			ITicketAlertRepository ticketAlertRepository,
			IWebhookContext webhookContext,
			IPersonRepository personRepository)
		{
			this.dbContext = dbContext;
			this.webServiceContext = webServiceContext;
			this.deadlineService = deadlineService;
			this.sectionService = sectionService;
			this.ticketRepository = ticketRepository;
			this.slaRepository = slaRepository;
			this.sectionRepository = sectionRepository;
			this.currentPersonService = currentPersonService;
			this.dbFunctionsRepository = dbFunctionsRepository;
			this.propertyRepository = propertyRepository;
			this.ticketChangeService = ticketChangeService;
			this.ticketAlertRepository = ticketAlertRepository;
			this.webhookContext = webhookContext;
			this.personRepository = personRepository;
		}

		/// <inheritdoc />
		public void Change(int ticketId, int newSlaId, CostModel cost, Ticket.ChangeSlaReason reason)
		{
			Log.Trace("{TicketId} {NewSlaId} {Reason}", ticketId, newSlaId, reason.ToString());

			using (var scope = dbContext.GetScope())
			{
				// All later writes, including the deadline change and the alert recalculation,
				// belong to this transaction; the early return and any exception leave before the
				// commit at the end.
				scope.BeginTransaction();

				var ticket = 
					ticketRepository.GetById(ticketId) 
					?? throw new ArgumentException($"Ticket with ID {ticketId} does not exist.");

				var newSla = 
					slaRepository.GetById(newSlaId) 
					?? throw new ArgumentException($"SLA with ID {newSlaId} does not exist.");

				// Choosing the SLA the ticket already has does nothing: it returns before any
				// permission check, event or history entry.
				if (ticket.liHdTicketSlaId == newSla.iSlaId)
				{
					Log.Debug("SLA not changed.");
					return;
				}

				var section = sectionRepository.GetById(ticket.liHdTicketHdSectionId);
				// The requester and the requested-for person must both have the new SLA in the
				// ticket's section; when they are the same person the second lookup is skipped.
				// Example: requester 5 with requested-for 9 needs two true answers, while
				// requester 5 for themself needs one.
				var hasPermissions = personRepository.HasSlaInSection(ticket.liHdTicketUserPersonId, newSlaId, ticket.liHdTicketHdSectionId)
				    &&(ticket.liHdTicketUserPersonId == ticket.RequestedForPersonId ||
				        personRepository.HasSlaInSection(ticket.RequestedForPersonId, newSlaId, section.iHdSectionId));

				if (!hasPermissions)
				{
					throw new ValidationException(Localization.RequesterOrRequestedForNotHaveThisSlaForService);
				}

				var lang = sectionService.GetLanguage(section);
				var oldSlaLoc = slaRepository.GetByIdLocalized(ticket.liHdTicketSlaId, lang);
				var newSlaLoc = slaRepository.GetByIdLocalized(newSla.iSlaId, lang);

				// The new SLA id is set before ChangeDeadline runs, so the ticket handed to the
				// deadline service already carries it.
				ticket.liHdTicketSlaId = newSla.iSlaId;

				webServiceContext.Events.AddTicketChangedEvent(ticket, $"{nameof(tHdTicket)}.{nameof(tHdTicket.liHdTicketSlaId)}");
				webhookContext.Events.AddTicketChangedEvent(ticket, $"{nameof(tHdTicket)}.{nameof(tHdTicket.liHdTicketSlaId)}");

				// This method writes the ticket row only when ChangeDeadline returns true.
				if (ChangeDeadline(ticket, newSlaLoc, lang, reason, cost))
				{
					ticketRepository.Update(ticket);
				}

				ticketChangeService.NewChange(
					ticketId, 
					authorPersonId: currentPersonService.Get().iPersonId, 
					fieldName: nameof(tHdTicket.liHdTicketSlaId), 
					oldValue: oldSlaLoc.iSlaId, 
					newValue: newSlaLoc.iSlaId);

				ticketRepository.RecalcNextActionDeadline(ticketId);
				ticketAlertRepository.RecalcForTicketByTypes(ticketId, TicketAlert.ApprovalNearDeadline, TicketAlert.ApprovalNearEscalation);
				scope.CommitTransaction();
			}
		}

		/// <summary>
		/// Recalculates the deadline in given tHdTicket and returns true if it has to be saved to DB.
		/// </summary>
		/// <param name="ticket">Ticket to address.</param>
		/// <param name="newSlaLoc">New SLA.</param>
		/// <param name="sectionLanguage">Language of the section in which the ticket was created.</param>
		/// <param name="reason">Reason for SLA change.</param>
		/// <returns>True if the ticket instance needs to be written to database.</returns>
		protected bool ChangeDeadline(tHdTicket ticket, vSlaLoc newSlaLoc, CultureInfo sectionLanguage, Ticket.ChangeSlaReason reason, CostModel cost)
		{
			Log.Trace(nameof(Change));

			// When CompareWithTolerance reports false for the current deadline against
			// OriginalDeadline with the 5-minute tolerance, the deadline is kept and true is
			// returned, so Change still saves the new SLA id.
			if (!ticket.dHdTicketDeadline.CompareWithTolerance(ticket.OriginalDeadline, DeadlineToleranceMinutes))
			{
				Log.Debug("Deadline has not been changed.");
				return true;
			}

			// The deadline is counted from the ticket's dHdTicket time, not from now, using the
			// new SLA's deadline hours and opening hours.
			var newDeadline = ticket.dHdTicket.AddHoursInOpeningHours(
				newSlaLoc.nSlaDeadlineHours,
				newSlaLoc.liOpeningHoursId,
				dbFunctionsRepository);
			Log.Debug("Changing deadline to {0}. Reason={1}", newDeadline, reason.ToString());

			// calculate and save new SLA deadline
			ticket.OriginalDeadline = newDeadline;
			// OriginalDeadline is overwritten so that later SLA changes compare against this SLA's
			// deadline; the first reaction deadline uses the reaction hours from the same start
			// time and schedule.
			ticket.FirstReactionDeadline = ticket.dHdTicket.AddHoursInOpeningHours(
				newSlaLoc.nSlaReactionHours,
				newSlaLoc.liOpeningHoursId,
				dbFunctionsRepository);

			string deadlineChangeMessage;
			// Only the ticket-edit and move-to-service reasons have a message; any other reason
			// throws after OriginalDeadline and FirstReactionDeadline are already set on the
			// in-memory ticket.
			switch (reason)
			{
				case Ticket.ChangeSlaReason.TicketEdit:
					deadlineChangeMessage = Localization.ResourceManager.GetString(nameof(Localization.SLADeadlineChanged), sectionLanguage);
					break;
				case Ticket.ChangeSlaReason.MoveToService:
					deadlineChangeMessage = Localization.ResourceManager.GetString(nameof(Localization.MoveTicketToSectionChangedSlaDeadlineChanged), sectionLanguage);
					break;
				default:
					throw new NotImplementedException($"SLA change reason {reason} not implemented.");
			}

			var message = new Common.Model.HtmlTextModel(HtmlUtils.AddHtmlTags(propertyRepository, deadlineChangeMessage), null);
			// The localized message, wrapped in HTML tags, goes to the deadline service with no
			// flags. A result of 0 returns true; any other result returns false, and Change then
			// skips its own update.
			var result = deadlineService.Change(ticket, newDeadline, message, cost, Ticket.ChangeDeadlineFlags.None);

			return result == 0;
		}
	}
}
