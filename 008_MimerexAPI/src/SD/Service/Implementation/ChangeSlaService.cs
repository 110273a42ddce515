/*
 * Moves a ticket to another SLA inside a database transaction. It checks that the requester and,
 * when different, the requested-for person both have the new SLA in the ticket's section.
 * ChangeDeadline may then recompute the SLA deadlines from the opening hours and route the new
 * deadline through the deadline service, which logs an act and notifies. The change is recorded in
 * the ticket change log, and the next-action deadline and SLA alerts are recalculated after the
 * ticket is saved. Ticket-changed events go to both the web-service and webhook contexts.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Model.Database.ActOperation;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.Context;
using Mimerex.API.Resources;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.SD.Repository;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using Ticket = Mimerex.API.SD.Model.Ticket;

namespace Mimerex.API.SD.Service.Implementation
{
	internal class ChangeSlaService : ServiceBase, IChangeSlaService
	{
		private const double DeadlineToleranceMinutes = 5;  // because of delays between ChangeSla and ChangeDeadline in ChangeSlaForTicket

		private readonly IDbContext dbContext;
		private readonly IWebServiceContext webServiceContext;
		private readonly IChangeDeadlineService deadlineService;
		private readonly ISectionService sectionService;
		private readonly ITicketRepository ticketRepository;
		private readonly ISlaRepository slaRepository;
		private readonly ISectionRepository sectionRepository;
		private readonly ICurrentPersonService currentPersonService;
		private readonly ISlaDeadlineRepository dbFunctionsRepository;
		private readonly IPropertyRepository propertyRepository;
		private readonly ITicketChangeService ticketChangeService;
		private readonly ITicketAlertRepository ticketAlertRepository;
		private readonly IWebhookContext webhookContext;
		private readonly IPersonRepository personRepository;

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="dbContext"></param>
		/// <param name="webServiceContext"></param>
		/// <param name="deadlineService"></param>
		/// <param name="sectionService"></param>
		/// <param name="ticketRepository"></param>
		/// <param name="slaRepository"></param>
		/// <param name="sectionRepository"></param>
		/// <param name="currentPersonService"></param>
		/// <param name="dbFunctionsRepository"></param>
		/// <param name="propertyRepository"></param>
		/// <param name="ticketChangeService"></param>
		/// <param name="ticketAlertRepository"></param>
		/// <param name="personRepository"></param>
		public ChangeSlaService(IDbContext dbContext, IWebServiceContext webServiceContext, IChangeDeadlineService deadlineService, ISectionService sectionService,
			ITicketRepository ticketRepository, ISlaRepository slaRepository, ISectionRepository sectionRepository, ICurrentPersonService currentPersonService,
			ISlaDeadlineRepository dbFunctionsRepository, IPropertyRepository propertyRepository, ITicketChangeService ticketChangeService,
			ITicketAlertRepository ticketAlertRepository, IWebhookContext webhookContext, IPersonRepository personRepository)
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

		/// <summary>
		/// Throws ArgumentException for an unknown ticket or SLA, and ValidationException when the
		/// new SLA is not available to the people on the ticket.
		/// </summary>
		public void Change(int ticketId, int newSlaId, CostModel cost, Ticket.ChangeSlaReason reason)
		{
			Log.Trace("{TicketId} {NewSlaId} {Reason}", ticketId, newSlaId, reason.ToString());
			
			using var connectionScope = dbContext.GetScope();
			connectionScope.BeginTransaction();

			var ticket = ticketRepository.GetById(ticketId) ?? throw new ArgumentException($"Ticket with ID {ticketId} does not exist.");

			var newSla = slaRepository.GetById(newSlaId) ?? throw new ArgumentException($"SLA with ID {newSlaId} does not exist.");
			// Assigning the SLA the ticket already has is a no-op and returns without writing
			// anything.
			if (ticket.liHdTicketSlaId == newSla.iSlaId)
			{
				Log.Debug("SLA not changed.");
				return;
			}

			var section = sectionRepository.GetById(ticket.liHdTicketHdSectionId);

			// The requested-for person is only checked when it differs from the requester. A
			// ticket raised for oneself needs only the single check.
			if (!personRepository.HasSlaInSection(ticket.liHdTicketUserPersonId, newSlaId, ticket.liHdTicketHdSectionId) ||
				(ticket.liHdTicketUserPersonId != ticket.RequestedForPersonId && !personRepository.HasSlaInSection(ticket.RequestedForPersonId, newSlaId, section.iHdSectionId)))
			{
				throw new ValidationException(Localization.RequesterOrRequestedForNotHaveThisSlaForService);
			}

			var sectionLanguage = sectionService.GetLanguage(section);
			// The original localized SLA is read before the ticket's SLA id is overwritten, so the
			// change log can record the old id.
			var originalSlaLoc = slaRepository.GetByIdLocalized(ticket.liHdTicketSlaId, sectionLanguage);
			var slaLoc = slaRepository.GetByIdLocalized(newSla.iSlaId, sectionLanguage);

			ticket.liHdTicketSlaId = newSla.iSlaId;
			webServiceContext.Events.AddTicketChangedEvent(ticket, $"{nameof(tHdTicket)}.{nameof(tHdTicket.liHdTicketSlaId)}");
			webhookContext.Events.AddTicketChangedEvent(ticket, $"{nameof(tHdTicket)}.{nameof(tHdTicket.liHdTicketSlaId)}");

			// ChangeDeadline returns false when the deadline service already saved the ticket as
			// part of a real deadline change. Update is then skipped here.
			if (ChangeDeadline(ticket, slaLoc, sectionLanguage, reason, cost))
				ticketRepository.Update(ticket);

			ticketChangeService.NewChange(ticketId, currentPersonService.Get().iPersonId, "liHdTicketSlaId", originalSlaLoc.iSlaId, slaLoc.iSlaId);

			// The recalculations run after the new SLA and deadlines are written, so they see the
			// updated values.
			ticketRepository.RecalcNextActionDeadline(ticketId);

			ticketAlertRepository.RecalcForTicketByTypes(ticketId, AlertType.AlertTypeId.SlaReaction, AlertType.AlertTypeId.SlaSolution);

			connectionScope.CommitTransaction();
		}

		#region Protected methods

		/// <summary>
		/// Returns true when the caller still has to save the ticket, and false when the deadline
		/// service has already saved it.
		/// </summary>
		protected bool ChangeDeadline(tHdTicket ticket, vSlaLoc newSlaLoc, System.Globalization.CultureInfo sectionLanguage, Ticket.ChangeSlaReason reason, CostModel cost)
		{
			Log.Trace("Change");

			// Compares the current and original deadlines with a 5-minute tolerance. When
			// CompareWithTolerance reports false, the SLA-based recalculation is skipped and true
			// is returned so the SLA id is still saved.
			if (!ticket.dHdTicketDeadline.CompareWithTolerance(ticket.OriginalDeadline, DeadlineToleranceMinutes))
			{
				Log.Debug("Deadline has not been changed.");
				return true;
			}

			// The new deadline is nSlaDeadlineHours added to ticket.dHdTicket, counted only inside
			// the SLA's opening hours. OriginalDeadline takes the same value, so the tolerance
			// check matches on the next SLA change.
			var newDeadline = ticket.dHdTicket.AddHoursInOpeningHours(newSlaLoc.nSlaDeadlineHours, newSlaLoc.liOpeningHoursId, dbFunctionsRepository);
			Log.Debug("Changing deadline to {0}. Reason={1}", newDeadline, reason.ToString());
			ticket.OriginalDeadline = newDeadline;
			ticket.FirstReactionDeadline = ticket.dHdTicket.AddHoursInOpeningHours(newSlaLoc.nSlaReactionHours, newSlaLoc.liOpeningHoursId, dbFunctionsRepository); // set simplified value

			string slaChange;
			// Only ticket edit and moving to another service have a message. Any other reason
			// throws NotImplementedException before the deadline service is called.
			switch (reason)
			{
				case Ticket.ChangeSlaReason.TicketEdit:
					slaChange = Resources.Localization.ResourceManager.GetString("SLADeadlineChanged", sectionLanguage);
					break;
				case Ticket.ChangeSlaReason.MoveToService:
					slaChange = Resources.Localization.ResourceManager.GetString("MoveTicketToSectionChangedSlaDeadlineChanged", sectionLanguage);
					break;
				default:
					throw new NotImplementedException($"SLA change reason {reason} not implemented.");
			}

			var message = new HtmlTextModel(propertyRepository.AddHtmlTags(slaChange));
			// The deadline service returns 0 when the recomputed deadline equals the current one.
			// In that case it did not save the ticket, so true tells Change to save it.
			return deadlineService.Change(ticket, newDeadline, message, cost, Ticket.ChangeDeadlineFlags.None) == 0;
		}
		#endregion
	}
}
