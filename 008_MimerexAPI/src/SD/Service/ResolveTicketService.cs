/*
 * Marks a ticket resolved. The public Resolve loads the ticket and author and runs validation
 * outside any transaction; the private Resolve then does every write inside one transaction.
 * Inside it, the solver may be reassigned, the resolution time and resolver are stamped and the
 * status change is logged. CreateAct then builds the resolution act, the requester or only
 * subscribers are notified, and related parent and blocked tickets get a system act. Last, the
 * ticket moves into the section's Resolve-behavior state, and the new act's id is returned.
 * DontCallChangeState suppresses the status log, the already-resolved check and that final state
 * change.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.PersonRights;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Resources;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using Mimerex.Global;

namespace Mimerex.API.SD.Service
{
    using TicketState = Mimerex.API.Common.Model.Database.TicketState;
    class ResolveTicketService : ServiceBase, IResolveTicketService
    {
        private readonly IDbContext dbContext;
        private readonly ITicketRepository ticketRepository;
        private readonly ITicketService ticketService;
        private readonly IPersonRightsService personRightsService;
        private readonly IActService actService;
        private readonly ISectionService sectionService;
        private readonly ISectionRepository sectionRepository;
        private readonly IPropertyRepository propertyRepository;
        private readonly IPersonService personService;
        private readonly IPersonRepository personRepository;
        private readonly IChangeSolverService solverChangeService;
        private readonly IStateChangeService stateChangeService;
        private readonly ITicketStateRepository ticketStateRepository;
        private readonly ITicketRelationRepository ticketRelationRepository;
        private readonly INotificationServiceFactory notificationServiceFactory;
        private readonly ITicketParticipantService ticketParticipantService;
        private readonly ICurrentPersonService currentPersonService;

        public ResolveTicketService(
            IDbContext dbContext, 
            ITicketRepository ticketRepository,
            ITicketService ticketService,
            IPersonRightsService personRightsService,
            IActService actService,
            ISectionService sectionService,
            ISectionRepository sectionRepository,
            IPropertyRepository propertyRepository,
            IPersonService personService,
            IPersonRepository personRepository,
            IChangeSolverService solverChangeService,
            IStateChangeService stateChangeService,
            ITicketStateRepository ticketStateRepository,
            ITicketRelationRepository ticketRelationRepository,
            INotificationServiceFactory notificationServiceFactory,
            ITicketParticipantService ticketParticipantService,
            ICurrentPersonService currentPersonService)
        {
            this.dbContext = dbContext;
            this.ticketRepository = ticketRepository;
            this.ticketService = ticketService;
            this.personRightsService = personRightsService;
            this.actService = actService;
            this.sectionService = sectionService;
            this.sectionRepository = sectionRepository;
            this.propertyRepository = propertyRepository;
            this.personService = personService;
            this.personRepository = personRepository;
            this.solverChangeService = solverChangeService;
            this.stateChangeService = stateChangeService;
            this.ticketStateRepository = ticketStateRepository;
            this.ticketRelationRepository = ticketRelationRepository;
            this.notificationServiceFactory = notificationServiceFactory;
            this.ticketParticipantService = ticketParticipantService;
            this.currentPersonService = currentPersonService;
        }

        /// <summary>
        /// A ticket or person that cannot be found throws ArgumentException before validation. A
        /// null message becomes an empty HtmlTextModel, so later code reads message.Plaintext
        /// without a null check.
        /// </summary>
        public int Resolve(int ticketId, int authorPersonId, HtmlTextModel message, CostModel cost = null, DateTime? backResolved = null, Ticket.ResolveFlags flags = Ticket.ResolveFlags.None, HtmlTextModel statusChangeFormTable = null)
        {
            Log.Trace("{TicketId} {BackResolved} {AuthorPersonId} {Flags}", ticketId, backResolved, authorPersonId, flags);
            
            var ticket = ticketRepository.GetById(ticketId) ?? throw new ArgumentException($"Ticket with ID {ticketId} does not exist.");
            var authorPerson = personRepository.GetById(authorPersonId) ?? throw new ArgumentException($"Person with ID {authorPersonId} does not exist.");

            // Validation runs before the scope is opened, so its reads are not part of the
            // resolving transaction.
            Validate(ticket, authorPerson, backResolved, flags);

            return Resolve(ticket, authorPerson, message ?? new HtmlTextModel(null, null), cost, backResolved, flags, statusChangeFormTable);
        }

        private int Resolve(tHdTicket ticket, tPerson authorPerson, HtmlTextModel message, CostModel cost, DateTime? backResolved, Ticket.ResolveFlags flags, HtmlTextModel statusChangeFormTable = null)
        {
            using (var scope = dbContext.GetScope())
            {
                scope.BeginTransaction(null);
                
                var isSolverGroup = ticket.SolverGroupRoleId != null;
                var sectionSolverGroupsForSolverAndRequester = sectionRepository.GetSectionSolverGroupsForSolverAndRequester(
                    ticket.liHdTicketUserPersonId,
                    authorPerson.iPersonId,
                    ticket.liHdTicketHdSectionId);

                // -1 means leave unchanged and null means clear. These two sentinels let a single
                // Change call touch only the parts that need it.
                int? newSolverPersonId = -1;
                int? newSolverGroupId = -1;
                // The group is changed only when the ticket has no solver person and its solver
                // group is not among the groups shared by requester and author. Example: ticket
                // group 5, author not a section operator, lookup returns [7], so the group becomes
                // 7. If the lookup returns [7, 9], or the author is an operator, the group becomes
                // null.
                if (ticket.liHdTicketSolverPersonId == null &&
                    isSolverGroup &&!sectionSolverGroupsForSolverAndRequester.Contains(ticket.SolverGroupRoleId.Value))
                {
                    if (personRightsService.HaveTicketRole(authorPerson.iPersonId, null, ticket.liHdTicketHdSectionId, TicketRoles.SectionOperator, false) == false &&
                        sectionSolverGroupsForSolverAndRequester.Count() == 1)
                    {
                        newSolverGroupId = sectionSolverGroupsForSolverAndRequester.First();
                    }
                    else
                    {
                        newSolverGroupId = null;
                    }
                }

                // A non-system author holding any section role takes over an unassigned ticket, so
                // the resolver also becomes its solver.
                if (ticket.liHdTicketSolverPersonId == null &&
                    authorPerson.bPersonSystem == false &&
                        personRightsService.HaveTicketRole(authorPerson.iPersonId, null, ticket.liHdTicketHdSectionId,
                            TicketRoles.SectionSolver | TicketRoles.SectionOperator |
                            TicketRoles.SectionManager | TicketRoles.SectionExceptionalSolver))
                        { newSolverPersonId = authorPerson.iPersonId; }

                // Notifications and the first-solver-change check are suppressed here. The ticket
                // is reloaded so the edits that follow start from the reassigned version.
                if (newSolverPersonId != -1 || newSolverGroupId != -1)
                {
                    solverChangeService.Change(
                        ticket.iHdTicketId,
                        solverId: newSolverPersonId,
                        solverGroupId: newSolverGroupId,
                        message: null,
                        cost: null,
                        authorId: authorPerson.iPersonId,
                        flags: Ticket.ChangeSolverFlags.DontCheckFirstSolverChange | Ticket.ChangeSolverFlags.DontSendNotification);
                    ticket = ticketRepository.GetById(ticket.iHdTicketId);
                }

                // An existing resolution time is kept; otherwise the back-dated value wins over
                // now. The resolver is overwritten every time.
                if (ticket.dHdTicketResolved == null)
                    ticket.dHdTicketResolved = backResolved ?? DateTime.UtcNow;
                ticket.liHdTicketResolvedPersonId = authorPerson.iPersonId;
                ticketRepository.Update(ticket);


                var settings = new ChangeTicketStateSettingsModel();
                TicketState actState = null;
                // The target state is looked up here because both this log entry and the final
                // Change need it. The form table goes only into the log entry and is then cleared,
                // so the later Change does not receive it again.
                if (!flags.HasFlag(Ticket.ResolveFlags.DontCallChangeState))
                {
                    settings.StatusChangeFormTable = statusChangeFormTable;
                    actState = ticketStateRepository.GetByStateId(TicketStateBehavior.BehaviorId.Resolve, ticket.liHdTicketHdSectionId, currentPersonService.GetLocaleId());
                    var curState = ticketStateRepository.GetById(ticket.TicketStateId, currentPersonService.GetLocaleId());
                    stateChangeService.LogStatusChange(currentPersonService.Get().iPersonId, ticket.iHdTicketId, curState, actState, currentPersonService.GetLocaleId(), settings);
                    settings.StatusChangeFormTable = null;
                }

                var act = CreateAct(ticket, authorPerson.iPersonId, message, cost, backResolved, out var systemText, flags);

                // systemText is the styled back-resolution header that CreateAct prepended.
                // Cutting it out leaves the notification with only the author's message inside the
                // act HTML.
                var messageNotification = act.ActHtml ?? string.Empty;
                messageNotification = string.IsNullOrEmpty(systemText) ? messageNotification : messageNotification.Replace(systemText, "");

                var notificationService = notificationServiceFactory.Create();
                // DontNotifyUser limits the notice to subscribers; otherwise the general resolved
                // notification is sent.
                if (flags.HasFlag(Ticket.ResolveFlags.DontNotifyUser))
                    notificationService.NotifySubscribersOnTicketResolved(act.iActId, message.Plaintext, messageNotification);
                else
                    notificationService.NotifyOnTicketResolved(act.iActId, message.Plaintext, messageNotification);

                NotifyRelatedTickets(ticket);

                // actState is not null here, because it was loaded under the same flag condition
                // above.
                if (!flags.HasFlag(Ticket.ResolveFlags.DontCallChangeState))
                {
                    settings.IsAfterResolve = true;
                    if (flags.HasFlag(Ticket.ResolveFlags.IgnoreRights)) settings.IgnoreRights = true;
                    stateChangeService.Change(ticket.iHdTicketId, (int)actState.id, authorPerson.iPersonId, settings);
                }

                scope.CommitTransaction();

                return act.iActId;
            }
        }
        /// <summary>
        /// Checks run in this order: a transition to a Resolve state is available; the ticket is
        /// not already in a Resolve state (skipped with DontCallChangeState); all child requests
        /// are closed; author rights; the back-resolution date. The first failure throws.
        /// </summary>
        private void Validate(tHdTicket ticket, tPerson authorPerson, DateTime? backResolved, Ticket.ResolveFlags flags)
        {
            if (ticket == null)
                throw new ArgumentException("Ticket does not exist");

            if (!CanBeResolved(ticket))
                throw new Exceptions.ValidationException($"Ticket with ID {ticket.iHdTicketId} cannot be resolved, because its state has been changed.");

            if (!flags.HasFlag(Ticket.ResolveFlags.DontCallChangeState) && ticketStateRepository.GetById(ticket.TicketStateId, currentPersonService.GetLocaleId()).TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.Resolve)
                throw new Exceptions.ValidationException($"Ticket with ID {ticket.iHdTicketId} cannot be resolved, because it is already in Resolved state.");

            if (!ticketRepository.HasClosedAllChildRequests(ticket.iHdTicketId))
                throw new Exceptions.ValidationException(Localization.RequestCanNotBeResolvedBecauseItHasNotClosedSubrequests);

            RightsValidation(ticket, authorPerson, flags);
            BackResolveValidation(ticket, authorPerson, backResolved);
        }

        /// <summary>
        /// Returns true when any state available from the ticket has the Resolve behavior. A ticket
        /// whose workflow offers no such state is rejected.
        /// </summary>
        private bool CanBeResolved(tHdTicket ticket)
        {
            return ticketStateRepository
                .GetAvailable(ticket)
               .Any(state => state.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.Resolve);
        }

        private void RightsValidation(tHdTicket ticket, tPerson authorPerson, Ticket.ResolveFlags flags)
        {
            if (flags.HasFlag(Ticket.ResolveFlags.IgnoreRights))
                return;

            // The ticket id is passed and the section left null, so ticket-level roles such as
            // assigned solver or solver group member also qualify.
            if (!personRightsService.HaveTicketRole(authorPerson.iPersonId, ticket.iHdTicketId, null,
                    TicketRoles.SectionSolver | TicketRoles.SectionOperator |
                    TicketRoles.SectionManager | TicketRoles.TicketSolver |
                    TicketRoles.TicketSolverGroupMember))
                throw new Exceptions.CantResolveTicketInsufficientRightsException(Localization.DontHavePermissionToResolve);
        }

        private void BackResolveValidation(tHdTicket ticket, tPerson authorPerson, DateTime? backResolveDate)
        {
            if (backResolveDate != null)
            {
                // The repository returns both a verdict and a deadline. The deadline is used only
                // in the out-of-range message, converted to the author's time zone.
                var (state, deadline) = ticketRepository.CheckBackResolutionDeadline(ticket.iHdTicketId, backResolveDate);

                switch (state)
                {
                    case BackResolutionState.Ok:
                        // OK, do nothing
                        break;
                    case BackResolutionState.InFuture:
                        throw new Exceptions.BackResolveException(Localization.FillPastDateTime);
                    case BackResolutionState.OutOfDeadlineOrCreation:
                        throw new Exceptions.BackResolveException(string.Format(Localization.DateOutOfBackResolutionDeadline,
                            deadline.ConvertUtcDateToLocal(personService.GetTimeZoneWithFallback(authorPerson))));
                    default:
                        throw new Exceptions.BackResolveException("Unknown value BackResolutionState.");
                }
            }
        }

        /// <summary>
        /// systemText is set on both branches. It is empty when the author wrote nothing, because
        /// then the date line is the whole act text rather than a prefix to strip.
        /// </summary>
        private tAct CreateAct(tHdTicket ticket, int authorPersonId, HtmlTextModel message, CostModel cost, DateTime? backResolved, out string systemText, Ticket.ResolveFlags flags)
        {
            Log.Trace("{AuthorPersonId} {BackResolved}", authorPersonId, backResolved);

            var section = sectionRepository.GetById(ticket.liHdTicketHdSectionId);
            var language = sectionService.GetLanguage(section);
            var backResolvedMessage = string.Empty;
            // The act title is the Resolve state's name in the section's language, not the
            // author's locale.
            var actLocalizedBackResolved = ticketService.GetStateNameInSectionLanguage(TicketStateBehavior.BehaviorId.Resolve, ticket.iHdTicketId, language.LCID);
            HtmlTextModel messageWithSystemText;
            // Example: with an empty message and a back date, the act text is the resolved-date
            // line alone. With no back date, the text is null and only the attachments are kept.
            if (string.IsNullOrWhiteSpace(message.Plaintext))
            {
                messageWithSystemText = new HtmlTextModel(backResolved.HasValue ? string.Format(Localization.ResourceManager.GetString("ResolvedDate", language), backResolved.Value.ConvertUtcDateToLocal(sectionService.GetTimeZoneWithFallback(section))) : null, message.Attachments);
                systemText = string.Empty;
            }
            else
            {
                // With a message, the date line plus two line breaks is styled and inserted at the
                // start of the HTML body. Without a back date the prefix is empty.
                backResolvedMessage = backResolved.HasValue ? string.Format(Localization.ResourceManager.GetString("ResolvedDate", language), backResolved.Value.ConvertUtcDateToLocal(sectionService.GetTimeZoneWithFallback(section))) + "<br><br>" : "";
                systemText = HtmlUtils.AddDefaultStyleTags(backResolvedMessage, propertyRepository);
                messageWithSystemText = new HtmlTextModel(StringLib.InsertAtStartToHtmlWithBody(systemText, message.HtmlText), message.Attachments);
            }

            var settings = new ActCreateSettings()
            {
                Cost = cost,
                ActOperation = ActOperation.ActOperationId.Resolved,
                ShowToRequester = true,
                ActMark = ActMark.ActMarkId.RequestSolution,
                IgnoreRights = flags.HasFlag(Ticket.ResolveFlags.IgnoreRights),
                WaitingForUser = false
            };

            var ticketParticipants = ticketParticipantService.Get(ticket.iHdTicketId, false);
            var authorPerson = personRepository.GetById(authorPersonId);
            var mainTicketUserPerson = personRepository.GetById(ticket.liHdTicketUserPersonId);

            // Without participants, the requester person is given the name and email stored on the
            // ticket and is passed as the act recipient.
            if (!ticketParticipants.Any()) // Standard behavior
            {
                mainTicketUserPerson.sPerson = ticket.sHdTicketUser;
                mainTicketUserPerson.sPersonEmail = ticket.sHdTicketUserEmail;

                return actService.Create(ticket, actLocalizedBackResolved, messageWithSystemText, authorPerson, mainTicketUserPerson,
                        tActKind.ActKind.Process, settings);
            }
            else // With participants
            {
                // With participants, the recipient is null and ActTo lists the requester followed
                // by each participant, joined with "; ".
                var ticketRequesterInfo = new List<EmailModel> { new EmailModel(mainTicketUserPerson.sPersonEmail, mainTicketUserPerson.sPerson) };
                foreach (var person in ticketParticipants)
                {
                    ticketRequesterInfo.Add(new EmailModel(person.sPersonEmail, person.sPerson));
                }
                settings.ActTo = ticketRequesterInfo.Reduce("; ", item => item.ToString());

                return actService.Create(ticket, actLocalizedBackResolved, messageWithSystemText, authorPerson, null,
                        tActKind.ActKind.Process, settings);
            }
        }
        /// <summary>
        /// For each Parent or Blocks relation, posts a system act on the other ticket that links
        /// back to this one. ticketId carries over between iterations, but relations of other types
        /// are skipped by the type test below.
        /// </summary>
        private void NotifyRelatedTickets(tHdTicket ticket)
        {
            Log.Trace();

            var displayText = string.Empty;
            var subject = string.Empty;
            var ticketMessageTag = string.Empty;
            var ticketId = 0;
            var ticketRelationTypeId = 0;

            var actSettings = new ActCreateSettings() { ShowToRequester = false, IgnoreRights = true };
            var ticketRelations = ticketRelationRepository.GetByTicketId(ticket.iHdTicketId);
            if (ticketRelations != null)
            {
                foreach (var relation in ticketRelations)
                {
                    // For Parent the related ticket is on the Begin side, and for Blocks on the
                    // End side. A relation that points back at this ticket is ignored.
                    if (relation.TicketRelationTypeId == (int)TicketRelationType.TicketRelationTypeId.Parent) ticketId = relation.BeginHdTicketId;
                    else if (relation.TicketRelationTypeId == (int)TicketRelationType.TicketRelationTypeId.Blocks) ticketId = relation.EndHdTicketId;
                    ticketRelationTypeId = relation.TicketRelationTypeId;
                    if (ticketId != 0)
                    {
                        if ((ticketRelationTypeId == (int)TicketRelationType.TicketRelationTypeId.Parent && ticketId != ticket.iHdTicketId) ||
                            (ticketRelationTypeId == (int)TicketRelationType.TicketRelationTypeId.Blocks && ticketId != ticket.iHdTicketId))
                        {

                            ticketMessageTag = ticket.sHdTicketMessageTag;
                            displayText = ticket.sHdTicket;
                            // The link is the configured web app URL plus /Ticket/ and this
                            // ticket's id, e.g. base + "/Ticket/42".
                            var urlPart = propertyRepository.WebAppUrl.Value;
                            var ticketUrl = urlPart + "/Ticket/" + ticket.iHdTicketId.ToString();

                            if (ticketRelationTypeId == (int)TicketRelationType.TicketRelationTypeId.Parent)
                                 subject = Localization.SubordinateTicketResolvedSubject;
                            else subject = Localization.BlockedTicketResolvedSubject;

                            var bodyTemplate = (ticketRelationTypeId == (int)TicketRelationType.TicketRelationTypeId.Parent)
                                ? Localization.SubordinateTicketResolvedMessage
                                : Localization.BlockedTicketResolvedMessage;

                            string linkedRequest = "(" + StringLib.CreateHtmlLink(ticketUrl, ticketMessageTag) + ")";
                            string message = string.Format(bodyTemplate, displayText, linkedRequest);
                            message = HtmlUtils.AddHtmlTags(propertyRepository, message);

                            HtmlTextModel attachments = new HtmlTextModel(message, null);
                            // The act is authored by the system person, hidden from the requester,
                            // and created with rights ignored.
                            var systemPerson = personRepository.GetSystem();
                            actService.Create(ticketId, subject, attachments, systemPerson, null, tActKind.ActKind.Other, actSettings);
                        }
                    }
                }
                // This runs once after the loop whenever the relation list is not null, even if
                // the list is empty or no act was posted.
                var notificationService = notificationServiceFactory.Create();
                notificationService.NotifyOnChildOrBlocksResolvedTicket(ticket.iHdTicketId);
            }
        }
    }
}
