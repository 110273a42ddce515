/*
 * Resolves a help-desk ticket. Validation runs first and outside any transaction. It checks the
 * ticket's state, the child requests, the author's rights and any back-dated resolution time. The
 * private Resolve then runs in one transaction. It may assign the author or one of the author's
 * groups as first solver, stamps the resolution, and logs the status change. It then creates a
 * resolution act that becomes the return value, notifies the requester or only the subscribers,
 * and posts acts on related tickets. It ends by moving the ticket to the section's Resolve state.
 * CreateAct hands back the system text it put in front of the message, and Resolve strips that
 * text from the HTML sent in notifications.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mimerex.API.Common.Data.Access;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.PersonRights;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.Resources;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using Mimerex.Global;
using AngleSharp;
using Hangfire;
using NLog;

namespace Mimerex.API.SD.Service.Implementation
{

    /// <summary>
    /// Holds only injected dependencies. All state lives in the database and passes through method
    /// arguments.
    /// </summary>
    class ResolveTicketService : ServiceBase, IResolveTicketService
    {
        #region Attributes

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

        #endregion

        #region Constructors and destructors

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

        #endregion

        #region Methods

        /// <summary>
        /// Returns the id of the resolution act. A null message becomes an empty HtmlTextModel, so
        /// later code can read Plaintext and HtmlText without null checks.
        /// </summary>
        public int Resolve(int ticketId, int authorPersonId, HtmlTextModel message, CostModel cost = null, DateTime? backResolved = null, Ticket.ResolveFlags flags = Ticket.ResolveFlags.None, HtmlTextModel statusChangeFormTable = null)
        {
            Log.Trace("{TicketId} {BackResolved} {AuthorPersonId} {Flags}", ticketId, backResolved, authorPersonId, flags);

            // An unknown ticket or person id throws ArgumentException before any validation or
            // writing.
            tHdTicket ticket = ticketRepository.GetById(ticketId)
                ?? throw new ArgumentException($"Ticket with ID {ticketId} does not exist.");

            tPerson author = personRepository.GetById(authorPersonId)
                ?? throw new ArgumentException($"Person with ID {authorPersonId} does not exist.");

            // Validation runs before the transaction is opened. A validation exception therefore
            // leaves nothing to roll back.
            Validate(ticket, author, backResolved, flags);

            return Resolve(ticket, author, message ?? new HtmlTextModel(), cost, backResolved, flags, statusChangeFormTable);
        }

        /// <summary>
        /// All writes and notifications here share one transaction scope. If any step throws before
        /// CommitTransaction, the solver change, the act and the state change are not committed
        /// together.
        /// </summary>
        private int Resolve(tHdTicket ticket, tPerson authorPerson, HtmlTextModel message, CostModel cost, DateTime? backResolved, Ticket.ResolveFlags flags, HtmlTextModel statusChangeFormTable = null)
        {
            using (var scope = dbContext.GetScope())
            {
                scope.BeginTransaction();

                var isGroupSolver = ticket.SolverGroupRoleId.HasValue;

                // Gets the solver groups in the ticket's section that apply to both the author and
                // the ticket's requester. They are used below to choose a first solver group.
                var resolverPersonGroupIds = sectionRepository.GetSectionSolverGroupsForSolverAndRequester(ticket.liHdTicketUserPersonId,
                    authorPerson.iPersonId, ticket.liHdTicketHdSectionId, false);

                // -1 means leave this unchanged. Null means pass null for this value to the solver
                // change. Any other value is the id to assign.
                int? firstSolverId = -1;
                int? firstSolverGroupId = -1;

                // Only applies when no solver person is set and the ticket's solver group is not
                // one of the author's groups. Example: solver group 7 and author groups {3}. An
                // author without the operator role and with exactly that one group gets group 3.
                // An operator, or an author with several groups or none, gets null.
                if (ticket.liHdTicketSolverPersonId == null && (isGroupSolver && !resolverPersonGroupIds.Contains(ticket.SolverGroupRoleId.Value)))
                {
                    if (!personRightsService.HaveTicketRole(authorPerson.iPersonId, null, ticket.liHdTicketHdSectionId, TicketRoles.SectionOperator, false) && resolverPersonGroupIds.Count() == 1)
                    {
                        firstSolverGroupId = resolverPersonGroupIds.First();
                    }
                    else
                    {
                        firstSolverGroupId = null;
                    }
                }

                // A system person is never made first solver. Any other author with a solver-type
                // role in the section becomes the solver of an unassigned ticket.
                if (ticket.liHdTicketSolverPersonId == null && !authorPerson.bPersonSystem)
                {
                    if (personRightsService.HaveTicketRole(authorPerson.iPersonId, null, ticket.liHdTicketHdSectionId,
                        TicketRoles.SectionSolver |
                        TicketRoles.SectionOperator |
                        TicketRoles.SectionManager |
                        TicketRoles.SectionExceptionalSolver))
                    {
                        firstSolverId = authorPerson.iPersonId;
                    }
                }

                // The solver change runs only if at least one value moved off -1. It skips the
                // first-solver check and sends no notification of its own.
                if (firstSolverId != -1 || firstSolverGroupId != -1)
                {
                    solverChangeService.Change(ticket.iHdTicketId,
                        firstSolverId, firstSolverGroupId, null, null,
                        authorPerson.iPersonId,
                        Ticket.ChangeSolverFlags.DontCheckFirstSolverChange | Ticket.ChangeSolverFlags.DontSendNotification);

                    // Reloads the ticket after the solver change, so the Update below does not
                    // write back the stale copy over the new solver values.
                    ticket = ticketRepository.GetById(ticket.iHdTicketId);
                }

                // An existing resolution time is kept. Otherwise the back-dated time is used, or
                // the current UTC time if there is none.
                if (!ticket.dHdTicketResolved.HasValue)
                    ticket.dHdTicketResolved = backResolved ?? DateTime.UtcNow;

                // The resolving person is overwritten with the author on every call.
                ticket.liHdTicketResolvedPersonId = authorPerson.iPersonId;

                ticketRepository.Update(ticket);

                ChangeTicketStateSettingsModel settings = new ChangeTicketStateSettingsModel();

                TicketState newState = null;
                // With DontCallChangeState, newState stays null and the state is neither logged
                // nor changed. The later block that reads newState.id checks the same flag.
                if (!flags.HasFlag(Ticket.ResolveFlags.DontCallChangeState))
                {
                    settings.StatusChangeFormTable = statusChangeFormTable; 
                    // Looks up the section's state whose behavior is Resolve, in the current
                    // person's locale.
                    newState = ticketStateRepository.GetByStateId(TicketStateBehavior.BehaviorId.Resolve, ticket.liHdTicketHdSectionId, currentPersonService.GetLocaleId());

                    //log status change
                    var oldState = ticketStateRepository.GetById(ticket.TicketStateId, currentPersonService.GetLocaleId());
                    // The status change is logged under the current person's id, which may differ
                    // from authorPersonId.
                    stateChangeService.LogStatusChange(currentPersonService.Get().iPersonId, ticket.iHdTicketId, oldState, newState, currentPersonService.GetLocaleId(), settings);
                    // The form table is cleared after logging, so it is attached to the log entry
                    // only and is not carried into the state change below.
                    settings.StatusChangeFormTable = null;
                }

                string systemText;
                tAct res = CreateAct(ticket, authorPerson.iPersonId, message,
                    cost, backResolved, out systemText, flags);

                var messageHtml = res.ActHtml ?? string.Empty;
                // Removes the back-dated prefix that CreateAct put in front of the message, so the
                // notifications carry only the author's text. Example: act HTML of "Resolved on
                // X<br><br>Done" becomes "Done" once the styled system text is removed.
                messageHtml = string.IsNullOrEmpty(systemText) ? messageHtml : messageHtml.Replace(systemText, "");

                INotificationService service = notificationServiceFactory.Create();
                // DontNotifyUser limits the notification to subscribers. Otherwise the general
                // resolved notification is sent.
                if (flags.HasFlag(Ticket.ResolveFlags.DontNotifyUser))
                    service.NotifySubscribersOnTicketResolved(res.iActId, message.Plaintext, messageHtml);
                else
                    service.NotifyOnTicketResolved(res.iActId, message.Plaintext, messageHtml);

                // Posts system acts on related tickets before the state change, inside the same
                // transaction.
                NotifyRelatedTickets(ticket);

                if (!flags.HasFlag(Ticket.ResolveFlags.DontCallChangeState))
                {
                    settings.IsAfterResolve = true;
                    if (flags.HasFlag(Ticket.ResolveFlags.IgnoreRights))
                    {
                        settings.IgnoreRights = true;
                    }
                    // newState is not null here because the block above ran under the same flag
                    // check.
                    stateChangeService.Change(ticket.iHdTicketId, newState.id, authorPerson.iPersonId, settings);
                }

                scope.CommitTransaction();

                return res.iActId;
            }
        }

        /// <summary>
        /// The checks run in a fixed order, so the first failing rule decides which exception the
        /// caller sees.
        /// </summary>
        private void Validate(tHdTicket ticket, tPerson authorPerson, DateTime? backResolved, Ticket.ResolveFlags flags)
        {
            if (ticket == null)
                throw new ArgumentException("Ticket does not exist");

            // A ticket can only be resolved while some state reachable from its current state has
            // the Resolve behavior.
            if (!CanBeResolved(ticket))
                throw new ValidationException($"Ticket with ID {ticket.iHdTicketId} cannot be resolved, because its state has been changed.");

            // Resolving again from a state that is already Resolve is rejected only when a state
            // change would follow.
            if (!flags.HasFlag(Ticket.ResolveFlags.DontCallChangeState))
            {
                TicketState currentState = ticketStateRepository.GetById(ticket.TicketStateId, currentPersonService.GetLocaleId());
                if (currentState.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.Resolve)
                    throw new ValidationException($"Ticket with ID {ticket.iHdTicketId} cannot be resolved, because it is already in Resolved state.");
            }

            // Resolution is blocked while any child request of this ticket is still open.
            if (!ticketRepository.HasClosedAllChildRequests(ticket.iHdTicketId))
            {
                throw new ValidationException(Localization.RequestCanNotBeResolvedBecauseItHasNotClosedSubrequests);
            }

            RightsValidation(ticket, authorPerson, flags);
            BackResolveValidation(ticket, authorPerson, backResolved);
        }

        /// <summary>
        /// True when at least one state returned by GetAvailable for this ticket has the Resolve
        /// behavior.
        /// </summary>
        private bool CanBeResolved(tHdTicket ticket)
        {
            return ticketStateRepository.GetAvailable(ticket).Any(state => state.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.Resolve);
        }

        /// <summary>
        /// IgnoreRights skips the check. Otherwise the author needs a section role or must be the
        /// ticket's solver or a member of its solver group, else a rights exception carries the
        /// localized message.
        /// </summary>
        private void RightsValidation(tHdTicket ticket, tPerson authorPerson, Ticket.ResolveFlags flags)
        {
            if (flags.HasFlag(Ticket.ResolveFlags.IgnoreRights))
                return;

            // This call passes the ticket id and a null section, unlike the section-level checks
            // in Resolve that pass a section and no ticket.
            if (!personRightsService.HaveTicketRole(authorPerson.iPersonId, ticket.iHdTicketId, null,
                TicketRoles.SectionSolver |
                TicketRoles.SectionOperator |
                TicketRoles.SectionManager |
                TicketRoles.TicketSolver |
                TicketRoles.TicketSolverGroupMember))
            {
                throw new CantResolveTicketInsufficientRightsException(Localization.DontHavePermissionToResolve);
            }
        }

        /// <summary>
        /// Does nothing when no back date is given. Item1 of the repository result is the verdict,
        /// and Item2 is the limit date shown in the error message.
        /// </summary>
        private void BackResolveValidation(tHdTicket ticket, tPerson authorPerson, DateTime? backResolveDate)
        {
            if (backResolveDate != null)
            {
                var result = ticketRepository.CheckBackResolutionDeadline(ticket.iHdTicketId, backResolveDate);

                switch (result.Item1)
                {
                    case BackResolutionState.Ok: break;

                    case BackResolutionState.InFuture: throw new BackResolveException(Localization.FillPastDateTime);

                    case BackResolutionState.OutOfDeadlineOrCreation:
                        // The limit date is converted from UTC to the author's time zone, with a
                        // fallback, before it is put into the localized message.
                        throw new BackResolveException(string.Format(Localization.DateOutOfBackResolutionDeadline, result.Item2.ConvertUtcDateToLocal(
                            personService.GetTimeZoneWithFallback(authorPerson))));

                    default:
                        // Any verdict value not listed above is rejected rather than treated as
                        // valid.
                        throw new BackResolveException($"Unknown value {nameof(BackResolutionState)}.");
                }
            }
        }

        /// <summary>
        /// Builds and stores the resolution act in the section's language. systemText returns the
        /// styled date prefix, or an empty string when nothing was put in front of the message.
        /// </summary>
        private tAct CreateAct(tHdTicket ticket, int authorPersonId, HtmlTextModel message, CostModel cost, DateTime? backResolved, out string systemText, Ticket.ResolveFlags flags)
        {
            Log.Trace("{AuthorPersonId} {BackResolved}", authorPersonId, backResolved);

            tHdSection section = sectionRepository.GetById(ticket.liHdTicketHdSectionId);
            var cultureInfo = sectionService.GetLanguage(section);

            string stateName = string.Empty;
            string systemUnsantizedText = string.Empty;

            // The act title is the Resolve state name in the section's language, taken from the
            // culture's LCID.
            stateName = ticketService.GetStateNameInSectionLanguage(TicketStateBehavior.BehaviorId.Resolve, ticket.iHdTicketId, cultureInfo.LCID);

            HtmlTextModel actMessage;
            // With a blank message, the act body is just the localized resolved date, or null
            // without a back date. Attachments are kept, and nothing needs stripping later.
            if (string.IsNullOrWhiteSpace(message.Plaintext))
            {
                actMessage = new HtmlTextModel(backResolved != null ? string.Format(Localization.ResourceManager.GetString("ResolvedDate", cultureInfo), backResolved.Value.ConvertUtcDateToLocal(sectionService.GetTimeZoneWithFallback(section))) : null, message.Attachments);
                systemText = string.Empty;
            }
            else
            {
                // With a message, the resolved date plus two line breaks is styled and put at the
                // start of the HTML body. The styled string is returned as systemText so that
                // Resolve can strip the exact same text.
                systemUnsantizedText = backResolved != null ? string.Format(Localization.ResourceManager.GetString("ResolvedDate", cultureInfo), backResolved.Value.ConvertUtcDateToLocal(sectionService.GetTimeZoneWithFallback(section))) + "<br><br>" : "";
                systemText = HtmlUtils.AddDefaultStyleTags(systemUnsantizedText, propertyRepository);
                actMessage = new HtmlTextModel(StringLib.InsertAtStartToHtmlWithBody(systemText, message.HtmlText), message.Attachments);
            }

            // The act is shown to the requester, is marked as the request's solution, and does not
            // set the ticket to waiting for the user.
            ActCreateSettings settings = new ActCreateSettings
            {
                Cost = cost,
                ActOperation = ActOperation.ActOperationId.Resolved,
                ShowToRequester = true,
                ActMark = ActMark.ActMarkId.RequestSolution,
                IgnoreRights = flags.HasFlag(Ticket.ResolveFlags.IgnoreRights),
                WaitingForUser = false
            };

            var incomingPersons = ticketParticipantService.Get(ticket.iHdTicketId);
            var author = personRepository.GetById(authorPersonId);
            var ticketUser = personRepository.GetById(ticket.liHdTicketUserPersonId);

            // With no extra participants, the ticket's stored requester name and email are copied
            // onto the loaded person and passed as the recipient.
            if (!incomingPersons.Any())
            {
                ticketUser.sPerson = ticket.sHdTicketUser;
                ticketUser.sPersonEmail = ticket.sHdTicketUserEmail;
                return actService.Create(ticket, stateName, actMessage, author, ticketUser, actKind: tActKind.ActKind.Process,
                    settings: settings);
            }

            // With participants, the recipient list starts with the requester and adds each
            // participant in order. The list is joined with "; " into ActTo, and no single
            // recipient person is passed.
            var toEmails = new List<EmailModel>
            {
                new EmailModel(ticketUser.sPersonEmail, ticketUser.sPerson)
            };
            foreach (var person in incomingPersons)
            {
                toEmails.Add(new EmailModel(person.sPersonEmail, person.sPerson));
            }

            settings.ActTo = toEmails.Reduce("; ", item => item.ToString());

            return actService.Create(ticket, stateName, actMessage, author, null, actKind: tActKind.ActKind.Process,
                    settings: settings);
        }

        /// <summary>
        /// Posts a system-authored act on each ticket linked to this one by a Child or Blocks
        /// relation. The act is hidden from the requester and bypasses rights.
        /// </summary>
        private void NotifyRelatedTickets(tHdTicket ticket)
        {
            Log.Trace("");

            string subject = string.Empty;
            string name = string.Empty;
            string shortName = string.Empty;
            string shortTName = string.Empty;
            int resolvedTicketId = 0;
            int relationType = 0;

            ActCreateSettings settings = new ActCreateSettings();
            settings.ShowToRequester = false;
            settings.IgnoreRights = true;

            // A null result skips both the acts and the final notification.
            var relations = ticketRelationRepository.GetByTicketId(ticket.iHdTicketId);
            if (relations != null)
            {
                foreach (var relation in relations)
                {
                    // For Child relations the act goes to BeginHdTicketId, and for Blocks
                    // relations to EndHdTicketId. The id is not reset per relation, but relations
                    // of other types fail the inner check because it also tests relationType.
                    if (relation.TicketRelationTypeId == (int)TicketRelationType.TicketRelationTypeId.Child)
                    {
                        resolvedTicketId = relation.BeginHdTicketId;
                    }
                    else if (relation.TicketRelationTypeId == (int)TicketRelationType.TicketRelationTypeId.Blocks)
                    {
                        resolvedTicketId = relation.EndHdTicketId;
                    }
                    relationType = relation.TicketRelationTypeId;
                    if (resolvedTicketId != 0)
                    {
                        // Skips a relation whose target is this ticket itself. Example: resolving
                        // ticket 10 with a Child relation whose Begin id is 4 posts an act on
                        // ticket 4.
                        if ((relationType == (int)TicketRelationType.TicketRelationTypeId.Child &&
                             resolvedTicketId != ticket.iHdTicketId) ||
                            (relationType == (int)TicketRelationType.TicketRelationTypeId.Blocks &&
                             resolvedTicketId != ticket.iHdTicketId))
                        {
                            shortTName = ticket.sHdTicketMessageTag;
                            shortName = ticket.sHdTicket;
                            // The link points to this resolved ticket: the web app URL followed by
                            // /Ticket/ and the ticket id. The message tag is used as the link
                            // text.
                            var link = propertyRepository.WebAppUrl.Value;
                            link = link + "/Ticket/" + ticket.iHdTicketId;
                            if (relationType == (int)TicketRelationType.TicketRelationTypeId.Child)
                                subject = Localization.SubordinateTicketResolvedSubject;
                            else
                                subject = Localization.BlockedTicketResolvedSubject;

                            // The message template gets the ticket's name and the parenthesised
                            // link. Child and Blocks relations use different templates and
                            // subjects.
                            string message = string.Format(relationType == (int)TicketRelationType.TicketRelationTypeId.Child
                                ? Localization.SubordinateTicketResolvedMessage
                                : Localization.BlockedTicketResolvedMessage, shortName, "(" + StringLib.CreateHtmlLink(link, shortTName) + ")");

                            var messageContent = new HtmlTextModel(HtmlUtils.AddHtmlTags(propertyRepository, message));
                            var systemPerson = personRepository.GetSystem();

                            actService.Create(resolvedTicketId, subject, messageContent, systemPerson,
                                actKind: tActKind.ActKind.Other,
                                settings: settings);

                        }
                    }
                }
                // Called once after the loop whenever relations is not null, even when the list is
                // empty or no act was posted.
                notificationServiceFactory.Create().NotifyOnChildOrBlocksResolvedTicket(ticket.iHdTicketId);
            }
        }

        #endregion
    }
}
