/*
 * Moves a service-desk ticket to another section (service) inside one database transaction,
 * keeping the ticket's SLA, solver and solver group consistent with what the new section allows.
 * Move picks the SLA first and refuses the move if the requester, or a different requested-for
 * person, has no usable SLA there. It then rewrites the section, records an act and a change
 * entry, and adjusts SLA, workflow state and solver through the injected services. Finally it
 * raises notifications and ticket-changed events before committing. LogAct builds the act whose id
 * Move returns.
 */
using System;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Context;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Database = Mimerex.API.Common.Model.Database;
using Mimerex.API.Resources;
using Mimerex.Context.DB;

namespace Mimerex.API.SD.Service
{
    class MoveToSectionService : API.Common.Service.ServiceBase, IMoveToSectionService
    {
        private readonly IDbContext dbContext;
        private readonly ICurrentPersonService currentPersonService;
        private readonly ITicketRepository ticketRepository;
        private readonly IWebServiceContext webServiceContext;
        private readonly ISectionService sectionService;
        private readonly IPersonRepository personRepository;
        private readonly IActService actService;
        private readonly ISectionRepository sectionRepository;
        private readonly IChangeSlaService slaChangeService;
        private readonly ISlaRepository slaRepository;
        private readonly IChangeSolverService solverChangeService;
        private readonly IPersonRightsService personRightsService;
        private readonly IStateChangeService stateChangeService;
        private readonly ITicketChangeService ticketChangeService;
        private readonly INotificationServiceFactory notificationServiceFactory;
        private readonly IWebhookContext webhookContext;

        public MoveToSectionService(IDbContext dbContext, ICurrentPersonService currentPersonService, ITicketRepository ticketRepository,
            IWebServiceContext webServiceContext, ISectionService sectionService, IPersonRepository personRepository, IActService actService,
            ISectionRepository sectionRepository, IChangeSlaService slaChangeService, ISlaRepository slaRepository, IChangeSolverService solverChangeService,
            IPersonRightsService personRightsService, IStateChangeService stateChangeService, ITicketChangeService ticketChangeService,
            INotificationServiceFactory notificationServiceFactory, IWebhookContext webhookContext)
        {
            this.dbContext = dbContext;
            this.currentPersonService = currentPersonService;
            this.ticketRepository = ticketRepository;
            this.webServiceContext = webServiceContext;
            this.sectionService = sectionService;
            this.personRepository = personRepository;
            this.actService = actService;
            this.sectionRepository = sectionRepository;
            this.slaChangeService = slaChangeService;
            this.slaRepository = slaRepository;
            this.solverChangeService = solverChangeService;
            this.personRightsService = personRightsService;
            this.stateChangeService = stateChangeService;
            this.ticketChangeService = ticketChangeService;
            this.notificationServiceFactory = notificationServiceFactory;
            this.webhookContext = webhookContext;
        }

        /// <summary>
        /// Both newSolverId and newSolverGroupId use -1 to mean "not given by the caller", while
        /// null means "clear it". Throws ArgumentNullException when message is null,
        /// ArgumentException when the ticket is missing or already in the target section, and
        /// SlaAccessException when no SLA fits. The commit is reached only if no earlier step
        /// throws.
        /// </summary>
        public int Move(int ticketId, int newSectionId, HtmlTextModel message, CostModel cost = null, int? authorPersonId = null, int? newSolverId = -1, int? newSolverGroupId = -1)
        {
            Log.Trace("{TicketId} {NewSectionId} {Cost} {AuthorPersonId} {NewSolverId} {NewSolverGroupId}", ticketId, newSectionId, cost, authorPersonId, newSolverId, newSolverGroupId);

            if (message == null)
                throw new ArgumentNullException(nameof(message));

            using (var scope = dbContext.GetScope())
            {
                scope.BeginTransaction();

                Database.tHdTicket ticket = ticketRepository.GetById(ticketId) ?? throw new ArgumentException($"Ticket with ID {ticketId} does not exist.");

                // Originals are kept so the change record, the SLA comparison and the workflow
                // change can compare old and new values after the ticket is modified.
                int originalSectionId = ticket.liHdTicketHdSectionId;
                int originalSlaId = ticket.liHdTicketSlaId;
                int newSlaId = 0;

                if (originalSectionId == newSectionId)
                    throw new ArgumentException(Localization.TicketAlreadyInService);

                // newSlaId is SLA with Impact and Urgency as this ticket and requester has access to it. If there's no SLA like that, newSlaId will be default SLA.
                if (sectionRepository.HaveAnyColumn(newSectionId, new string[] { nameof(ticket.Impact), nameof(ticket.Urgency) }))
                {
                    // This lookup runs only when the new section has an Impact or Urgency column.
                    // A result of 0 means no matching SLA, so the next step falls back to the
                    // ticket's current SLA.
                    newSlaId = slaRepository.GetByImpactUrgency(ticket.Impact, ticket.Urgency, newSectionId, ticket.liHdTicketUserPersonId);
                }

                // if sla by impact urgency not found keep original sla
                if (newSlaId == 0)
                    newSlaId = originalSlaId;

                // The candidate is saved before the requester fallback below, so the requested-for
                // check tests the same candidate SLA and not the requester's default.
                int originalNewSlaId = newSlaId;
                if (!personRepository.HasSlaInSection(ticket.liHdTicketUserPersonId, newSlaId, newSectionId)) // if requester doesn't has newSlaId in this section
                {
                    // newSlaId is default SLA (if Impact and Urgency exist) or some SLA requester has access to
                    Database.tSla defaultSla = personRepository.GetDefaultSlaInSection(ticket.liHdTicketUserPersonId, newSectionId);
                    if (defaultSla is null)
                        throw new SlaAccessException(Localization.RequesterOrRequestedForNotHaveThisSlaForService);
                    newSlaId = defaultSla.iSlaId;
                }

                // A separate requested-for person must have either the candidate SLA or a default
                // SLA in the new section. Otherwise the move fails even though the requester
                // passed.
                if (ticket.liHdTicketUserPersonId != ticket.RequestedForPersonId
                    && !personRepository.HasSlaInSection(ticket.RequestedForPersonId, originalNewSlaId, newSectionId)
                    && personRepository.GetDefaultSlaInSection(ticket.RequestedForPersonId, newSectionId) is null)
                {
                    throw new SlaAccessException(Localization.RequesterOrRequestedForNotHaveThisSlaForService);
                }

                // The section is written before the act, SLA, solver and workflow steps, which all
                // read the ticket or its id in its new section.
                ticket.liHdTicketHdSectionId = newSectionId;
                ticketRepository.Update(ticket);
                // Keeps the full-text index in step with the updated ticket row.
                ticketRepository.UpdateFts(ticketId);

                Database.tAct moveToSectionAct = LogAct(ticket, newSectionId, message, cost, authorPersonId);
                // The change entry is attributed to authorPersonId, or to the current person when
                // no author is given.
                ticketChangeService.NewChange(ticket.iHdTicketId, authorPersonId.GetValueOrDefault(currentPersonService.Get().iPersonId), nameof(ticket.liHdTicketHdSectionId), originalSectionId, newSectionId);

                // SLA history is written only when the SLA really differs. For example, with
                // original 5 and candidate 5 no SLA change is recorded.
                if (newSlaId != originalSlaId)
                    slaChangeService.Change(ticketId, newSlaId, cost: null, reason: Ticket.ChangeSlaReason.MoveToService);

                // solver isn't in new service - newSolverId will deafult solver can solve this ticket or null
                if (newSolverId == -1)
                {
                    // The current solver stays only when they hold an operator, solver or
                    // exceptional-solver role in the new section. If they don't, the -1 becomes
                    // null, which clears the solver further down.
                    if (ticket.liHdTicketSolverPersonId != null && !personRightsService.IsSectionRoleMember((int)ticket.liHdTicketSolverPersonId, newSectionId, Common.PersonRights.SectionRoles.Operator | Common.PersonRights.SectionRoles.Solver | Common.PersonRights.SectionRoles.ExceptionalSolver))
                        newSolverId = default(int?);
                }

                // solvergroup isn't in new service - newSolverGroupId will deafult solvergroup or null
                if (newSolverGroupId == -1)
                {
                    // The group is kept if the new section lists it as a solver group. If not, the
                    // -1 becomes null, so the group is cleared.
                    if (ticket.SolverGroupRoleId != null && !sectionRepository.IsSolverGroup(newSectionId, (int)ticket.SolverGroupRoleId))
                        newSolverGroupId = default(int?);
                }

                // Change workflow state when process has changed and there is isn't specified specific new SolverId or SolverGroupId on new section
                if (originalSectionId != newSectionId)
                {
                    // This is true when the caller gave neither solver nor group and both current
                    // ones can stay (both -1), or when both were cleared (both null). A mix, such
                    // as solver -1 and group null, gives false.
                    bool pickIfAutoSolverAssignment = (newSolverId == -1 && newSolverGroupId == -1) || (newSolverId is null && newSolverGroupId is null);
                    stateChangeService.ChangeWorkflowToNewStateIfProcessChanged(ticket, authorPersonId, originalSectionId, newSectionId, pickIfAutoSolverAssignment);
                }

                // A non-zero value is a single solver id for the section. It is used only when no
                // solver was given or cleared above.
                int onlySolverId = sectionRepository.GetOnlySolverId(ticket.iHdTicketId, newSectionId);
                int? solverIdToSet = -1;
                int? changeSolverAuthorId = authorPersonId;
                HtmlTextModel changeSolverMessage = message;
                // An explicit or cleared solver (any value other than -1, including null) takes
                // precedence over the section's only solver.
                if (newSolverId != -1)
                {
                    solverIdToSet = newSolverId;
                }
                else if (onlySolverId != 0)
                {
                    solverIdToSet = onlySolverId;
                    // The section's only solver is assigned in the system person's name and
                    // without the move message, so that change is not attributed to the person who
                    // moved the ticket.
                    changeSolverAuthorId = personRepository.GetSystem().iPersonId;
                    changeSolverMessage = null; // MimerexBot takes and take different message        
                }

                // For example, with solver 42 from the only-solver rule and group still -1, Change
                // is called with 42 and -1. If both values are still -1, no solver change runs at
                // all.
                if (solverIdToSet != -1 || newSolverGroupId != -1)
                {
                    solverChangeService.Change(ticketId, solverIdToSet, newSolverGroupId, changeSolverMessage, authorId: changeSolverAuthorId, flags: Ticket.ChangeSolverFlags.IgnoreRequiredColumns);
                }

                // The current person's cached rights are dropped because their access may depend
                // on the ticket's section.
                personRightsService.ClearUserRightsCache(currentPersonService.Get().iPersonId);

                INotificationService notificationService = notificationServiceFactory.Create();
                // Notifications and the web-service and webhook events are queued before the
                // commit and use the act created for this move.
                notificationService.NotifyOnTicketSectionChanged(moveToSectionAct.iActId, newSectionId, message.Plaintext, message.HtmlText);
                webServiceContext.Events.AddTicketChangedEvent(ticket, "tHdTicket.liHdTicketHdSectionId", authorPersonId);
                webhookContext.Events.AddTicketChangedEvent(ticket, "tHdTicket.liHdTicketHdSectionId", authorPersonId);

                scope.CommitTransaction();

                return moveToSectionAct.iActId;
            }
        }

        /// <summary>
        /// Creates the "moved to service" act. Its subject is the localized phrase in the ticket
        /// section's language, followed by the new section's name in quotes. The act is hidden from
        /// the requester and created with IgnoreRights set. The author is the given person, or the
        /// current person when no id is given.
        /// </summary>
        private Database.tAct LogAct(Database.tHdTicket ticket, int newSectionId, HtmlTextModel message, CostModel cost, int? authorPersonId)
        {
            Log.Trace("{NewSectionId} {AuthorPersonId}", newSectionId, authorPersonId);

            var ticketLanguage = sectionService.GetTicketSectionLanguage(ticket.iHdTicketId);
            string subject = Localization.ResourceManager.GetString("MovedToService", ticketLanguage) + " \"" + sectionRepository.GetNameInItsLanguage(newSectionId) + "\"";
            tPerson author = authorPersonId.HasValue ? personRepository.GetById(authorPersonId.Value) : currentPersonService.Get();

            ActCreateSettings actSettings = new ActCreateSettings() { Cost = cost, ActOperation = ActOperation.ActOperationId.MovedToService, ShowToRequester = false, IgnoreRights = true };
            return actService.Create(ticket, subject, message, author, null, tActKind.ActKind.Process, actSettings);
        }
    }
}
