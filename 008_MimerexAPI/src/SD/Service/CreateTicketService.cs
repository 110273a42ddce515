/*
 * Creates a service-desk ticket from a NewTicketModel inside one database transaction and returns
 * the populated tHdTicket. Create first validates and defaults the model. It then reserves an id
 * and inserts a minimal row, and fills in the tag, subject, deadlines and column values before
 * writing the row again. After that it creates the starting act, links objects and participants,
 * refreshes full-text data, checks required columns and raises notifications and events. Solver
 * assignment, approval and rule evaluation follow. The private helpers share state only through
 * the model they are handed, so the order of calls in Create decides what each helper can read.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Context;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Resources;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.Context.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Mimerex.API.SD.Service
{
    /// <summary>
    /// Class CreateTicketService.
    /// Implements the <see cref="Mimerex.API.SD.Service.Interfaces.ICreateTicketService" />
    /// </summary>
    /// <seealso cref="Mimerex.API.SD.Service.Interfaces.ICreateTicketService" />
    internal class CreateTicketService : ServiceBase, ICreateTicketService
    {
        /// <summary>
        /// Injected collaborators, each assigned once in the constructor; only the ticket type
        /// factory and webhook context are readonly.
        /// </summary>
        private ITicketRepository ticketRepository;
        private IColumnValueService columnValueService;
        private IColumnRepository columnRepository;
        private IColumnValueRepository columnValueRepository;
        private ITicketStateService ticketStateService;
        private ISectionRepository sectionRepository;
        private ISectionService sectionService;
        private ISlaRepository slaRepository;
        private ISlaDeadlineRepository slaDeadlineRepository;
        private IStateChangeService stateChangeService;
        private IDbContext dbContext;
        private IPersonTicketDisplayRepository personTicketDisplayRepository;
        /// <summary>
        /// Receives the ticket-created event, while webhookContext below receives the
        /// status-transition event for the same ticket.
        /// </summary>
        private IWebServiceContext webServiceContext;
        private IPersonRepository personRepository;
        private ITicketTypeRepository ticketTypeRepository;
        private ICustomColumnsService customColumnsService;
        private ITicketNodeRepository ticketNodeRepository;
        private IActService actService;
        private ITicketService ticketService;
        private IAccountRepository accountRepository;
        /// <summary>
        /// Despite its name, this resolves linked objects (nodes) by id, supplying the names and
        /// paths used by the Objects and ObjectsPath subject placeholders.
        /// </summary>
        private IObjectRepository nodeRepository;
        private IChangeSolverService changeSolverService;
        private ITicketParticipantRepository ticketParticipantRepository;
        private INotificationServiceFactory notificationServiceFactory;
        private IPersonRightsService personRightsService;
        private IReceivedMessageRuleService receivedMessageRuleService;
        private readonly ITicketTypeServiceFactory ticketTypeServiceFactory;
        private ICurrentPersonService currentPersonService;
        private readonly IWebhookContext webhookContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="CreateTicketService"/> class.
        /// </summary>
        /// <param name="ticketRepository">The ticket repository.</param>
        /// <param name="columnValueService">The column value service.</param>
        /// <param name="columnRepository">The column repository.</param>
        /// <param name="columnValueRepository">The column value repository.</param>
        /// <param name="ticketStateService">The ticket state service.</param>
        /// <param name="sectionRepository">The section repository.</param>
        /// <param name="sectionService">The section service.</param>
        /// <param name="slaRepository">The sla repository.</param>
        /// <param name="slaDeadlineRepository">The sla deadline repository.</param>
        /// <param name="stateChangeService">The state change service.</param>
        /// <param name="dbContext">Database context.</param>
        /// <param name="personTicketDisplayRepository">The person ticket display repository.</param>
        /// <param name="webServiceContext">The web service context.</param>
        /// <param name="personRepository">The person repository.</param>
        /// <param name="ticketTypeRepository">The ticket type repository.</param>
        /// <param name="customColumnsService">The custom columns service.</param>
        /// <param name="ticketNodeRepository">The ticket node repository.</param>
        /// <param name="actService">The act service.</param>
        /// <param name="ticketService">The ticket service.</param>
        public CreateTicketService(ITicketRepository ticketRepository, IColumnValueService columnValueService, IColumnRepository columnRepository, 
            IColumnValueRepository columnValueRepository, ITicketStateService ticketStateService, ISectionRepository sectionRepository, 
            ISectionService sectionService, ISlaRepository slaRepository, ISlaDeadlineRepository slaDeadlineRepository, 
            IStateChangeService stateChangeService, IDbContext dbContext, IPersonTicketDisplayRepository personTicketDisplayRepository, 
            IWebServiceContext webServiceContext, IPersonRepository personRepository, ITicketTypeRepository ticketTypeRepository, 
            ICustomColumnsService customColumnsService, ITicketNodeRepository ticketNodeRepository, IActService actService, ITicketService ticketService,
            IAccountRepository accountRepository, IObjectRepository nodeRepository,
            IChangeSolverService changeSolverService, ITicketParticipantRepository ticketParticipantRepository, INotificationServiceFactory notificationServiceFactory,
            IPersonRightsService personRightsService, IReceivedMessageRuleService receivedMessageRuleService, ITicketTypeServiceFactory ticketTypeServiceFactory,
            ICurrentPersonService currentPersonService,
            IWebhookContext webhookContext)
        {
            // Only stores the dependencies; nothing is called here, so constructing the service
            // touches neither the database nor any context.
            this.ticketRepository = ticketRepository;
            this.columnValueService = columnValueService;
            this.columnRepository = columnRepository;
            this.columnValueRepository = columnValueRepository;
            this.ticketStateService = ticketStateService;
            this.sectionRepository = sectionRepository;
            this.sectionService = sectionService;
            this.slaRepository = slaRepository;
            this.slaDeadlineRepository = slaDeadlineRepository;
            this.stateChangeService = stateChangeService;
            this.dbContext = dbContext;
            this.personTicketDisplayRepository = personTicketDisplayRepository;
            this.webServiceContext = webServiceContext;
            this.personRepository = personRepository;
            this.ticketTypeRepository = ticketTypeRepository;
            this.customColumnsService = customColumnsService;
            this.ticketNodeRepository = ticketNodeRepository;
            this.actService = actService;
            this.ticketService = ticketService;
            this.accountRepository = accountRepository;
            this.nodeRepository = nodeRepository;
            this.changeSolverService = changeSolverService;
            this.ticketParticipantRepository = ticketParticipantRepository;
            this.notificationServiceFactory = notificationServiceFactory;
            this.personRightsService = personRightsService;
            this.receivedMessageRuleService = receivedMessageRuleService;
            this.ticketTypeServiceFactory = ticketTypeServiceFactory;
            this.currentPersonService = currentPersonService;
            this.webhookContext = webhookContext;
        }

        /// <summary>
        /// Creates the ticket.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns>Created Ticket.</returns>
        /// <exception cref="System.ArgumentException">New ticket model cannot be NULL.</exception>
        public tHdTicket Create(NewTicketModel model)
        {
            using (var connectionScope = dbContext.GetScope())
            {
                // The check sits after the scope is opened, so the using block still disposes the
                // scope when a null model is rejected.
                if (model == null)
                    throw new ArgumentException("New ticket model cannot be NULL.");

                // Everything below runs in this transaction; any exception before
                // CommitTransaction leaves the commit unreached.
                connectionScope.BeginTransaction();

                if (model.ProcessIncommmingMessageRules)
                {
                    // Runs before ValidateAndSetDefaults, so any change these rules make to the
                    // model is validated and defaulted along with the rest.
                    receivedMessageRuleService.ProcessMoveToSectionRules(model);
                }
                model.ValidateAndSetDefaults(columnValueService: columnValueService, personRepository: personRepository, slaRepository: slaRepository, sectionRepository: sectionRepository, ticketRepository: ticketRepository, accountRepository: accountRepository, personRightsService: personRightsService);

                // A missing requester display name is filled from the guest person when the
                // requester is the guest, otherwise with the literal "<Empty>".
                if (model.Ticket.sHdTicketUser == null)
                {
                    var guestPerson = personRepository.GetGuest();
                    if(model.Ticket.liHdTicketUserPersonId == guestPerson.iPersonId)
                    {
                        model.Ticket.sHdTicketUser = guestPerson.sPerson;
                    }
                    else
                    {
                        model.Ticket.sHdTicketUser = "<Empty>";
                    }
                }

                // Reserves the id and inserts a minimal row; every later step that needs the id or
                // the section relies on this having run first.
                int newTicketId = CreateTicketBase(model);
                var ticketSection = sectionRepository.GetById(model.Ticket.liHdTicketHdSectionId);

                // The tag needs the new id, so it cannot be built before CreateTicketBase.
                CreateTag(model, newTicketId, ticketSection);

                SetSubject(model);

                // Also defaults the creation date, so dHdTicket is set before the row is written
                // again.
                SetDeadlines(model);

                // evaluate ticket type's additional columns and which of them are system (tHdTicket) and which custom (tHdTicketCust)
                // set which of system (tHdTicket) columns are not filled in ticket type
                var ticketTypeColumns = ticketTypeRepository.GetColumns(ticketSection.TicketTypeId);
                var filledSystemColumns = new Dictionary<string, bool>();
                var ticketTypeCustomColumns = new List<string>();
                // Fills filledSystemColumns and ticketTypeCustomColumns, which are read later by
                // NullSystemColumnsNotSetOnProcess and UpdateCustomColumns.
                PrepareColumns(model, ticketTypeColumns, filledSystemColumns, ticketTypeCustomColumns);

                // Writes the tag, subject, deadlines and other model fields onto the row that
                // CreateBasic inserted with only a few columns.
                ticketRepository.Update(model.Ticket);

                SetPersonTicketDisplayed(model, newTicketId);

                // Sets liHdTicketStartingActId, which SendNotifications dereferences with .Value,
                // so it must precede both notification calls.
                CreateInitialAct(model);

                // set rest as non-filled columns
                NullSystemColumnsNotSetOnProcess(model, filledSystemColumns);
                // Also persists the starting act id assigned by CreateInitialAct.
                ticketRepository.Update(model.Ticket); // update also the null-ed system columns, which are not used in the tickettype

                UpdateCustomColumns(model, ticketTypeCustomColumns);

                SetLinkedObjects(model, newTicketId);

                CheckRequestedForValue(model);

                // Runs after all system, custom and linked-object data are written, so the
                // full-text data sees the final values.
                ticketRepository.UpdateFts(newTicketId);

                // Skipped when the model asks to ignore required columns or when the section
                // defines its own new-ticket URL; otherwise a missing required column can abort
                // creation before commit.
                if (!model.IgnoreRequiredColumns && string.IsNullOrEmpty(ticketSection.sHdSectionNewHdTicketUrl))
                {
                    stateChangeService.CheckRequiredColumns(model.Ticket, ticketStateService.GetById(model.Ticket.TicketStateId), true);
                }

                // The first pass notifies only the requester; solvers are notified at the second
                // call, after solver assignment and rules may have changed the ticket.
                SendNotifications(model, true, false);

                // Webhooks
                int? personId = null;
                // For sample tickets the requester is recorded as the transition author; otherwise
                // the author is left null.
                if (model.Ticket.IsSample) personId = model.Ticket.liHdTicketUserPersonId;
                webhookContext.Events.AddTicketTransitionsToStatusEvent(model.Ticket, authorPersonId: personId);

                // Rights are ignored so that an approval state set at creation starts even when
                // the creating person lacks approval rights.
                stateChangeService.StartApprovalIfCurrentStateIsApprovalState(newTicketId, ignoreRights: true);

                if (model.AssignSolver)
                {
                    // Runs after the initial notifications to the user, so any solver change it
                    // makes is reflected in the later solver notification.
                    AutoAssignSolver(model, newTicketId);
                }

                if (model.ProcessIncommmingMessageRules)
                {
                    // The move-to-section part of the rules ran before validation; the remaining
                    // rules run here against the fully created ticket.
                    receivedMessageRuleService.ProcessRules(model.Ticket, null);
                }

                InsertToMainSolverServiceUsage(model);

                SendNotifications(model, false, true);

                if (model.AssignSolverGroupViaAW)
                {
                    // Uses the initial act author as the acting person for the solver-group check.
                    stateChangeService.CheckSolverGroupChange(model.Ticket, model.InitialActModel.ActAuthor.iPersonId);
                }

                EvaluateRelatedTicketRules(model);

                // Webhooks
                AddTicketCreatedEvent(model, personId);

                // The returned ticket is the same model instance that every step above has been
                // updating.
                connectionScope.CommitTransaction();

                return model.Ticket;
            }
        }

        private void SetPersonTicketDisplayed(NewTicketModel model, int newTicketId)
        {
            // Records the new ticket as displayed for its requester.
            personTicketDisplayRepository.Create(newTicketId, model.Ticket.liHdTicketUserPersonId);
        }

        private void SendNotifications(NewTicketModel model, bool notifyUser, bool notifySolvers)
        {
            // When SendNotification is false, both the user pass and the solver pass are skipped.
            if (model.SendNotification)
            {
                // A fresh notification service is taken from the factory on each call.
                var notificationService = notificationServiceFactory.Create();
                // Throws if the starting act id is unset, which is why Create calls
                // CreateInitialAct first.
                notificationService.NotifyOnTicketCreated(model.Ticket.liHdTicketStartingActId.Value, notifyUser, notifySolvers);
            }
        }

        private void AddTicketCreatedEvent(NewTicketModel model, int? authorPersonId = null)
        {
            // The author id is passed through unchanged; Create sets it only for sample tickets.
            webServiceContext.Events.AddTicketCreatedEvent(model.Ticket, authorPersonId: authorPersonId);
        }

        private void EvaluateRelatedTicketRules(NewTicketModel model)
        {
            // The factory builds a ticket type service per call, used here for one evaluation.
            var ticketTypeService = ticketTypeServiceFactory.CreateTicketTypeService();
            // Rules are evaluated against the ticket's new state rather than an earlier current
            // state, since the ticket has just been created.
            ticketTypeService.EvaluateRelatedTicketRules(ticketId: model.Ticket.iHdTicketId,
                forNewStateInsteadOfCurrent: true);
        }

        private void SetLinkedObjects(NewTicketModel model, int newTicketId)
        {
            // A null list means no objects are linked; an empty list also does nothing.
            if (model.LinkedObjects != null)
            {
                foreach (int nodeId in model.LinkedObjects)
                {
                    // Each object is linked and logged separately, with the initial act author
                    // recorded as the person making the link.
                    ticketNodeRepository.Create(newTicketId, nodeId, model.InitialActModel.ActAuthor.iPersonId);
                    ticketNodeRepository.LogNew(newTicketId, new[] { nodeId }, model.InitialActModel.ActAuthor.iPersonId);
                }
            }
        }

        private void UpdateCustomColumns(NewTicketModel model, List<string> ticketTypeCustomColumns)
        {
            // Nothing is written for custom columns when the model carries none.
            if (model.CustomColumns != null)
            {
                // if NullColumnsNotSetOnProcess is true, remove not used columns from the model
                if (model.NullColumnsNotSetOnProcess && ticketTypeCustomColumns != null)
                {
                    // The Where is lazy, so the filter runs when UpdateValues enumerates
                    // ColumnValues; only columns listed by the ticket type as tHdTicketCust
                    // survive.
                    model.CustomColumns.ColumnValues = model.CustomColumns.ColumnValues.Where(cv =>
                    {
                        return ticketTypeCustomColumns.Contains(cv.ColumnName);
                    });
                }

                // With NullColumnsNotSetOnProcess false, every supplied custom value is written
                // unfiltered.
                customColumnsService.UpdateValues(model.CustomColumns);
            }
        }

        private void SetDeadlines(NewTicketModel model)
        {
            // The SLA was chosen during validation; its opening hours and hour counts drive both
            // deadlines below.
            tSla sla = slaRepository.GetById(model.Ticket.liHdTicketSlaId);

            // get start of the sla deadline, deadline and reaction (also the ticket's creation date)
            DateTime startTime = model.Ticket.dHdTicket ??= DateTime.UtcNow;
            // OriginalDeadline starts equal to the deadline, so the two values match at creation.
            model.Ticket.dHdTicketDeadline = model.Ticket.OriginalDeadline = slaDeadlineRepository.GetDeadline(sla.liOpeningHoursId, startTime, sla.nSlaDeadlineHours);
            // The reaction deadline uses the SLA's reaction hours over the same opening hours and
            // start time.
            model.Ticket.FirstReactionDeadline = slaDeadlineRepository.GetDeadline(sla.liOpeningHoursId, startTime, sla.nSlaReactionHours);
        }

        private void SetSubject(NewTicketModel model)
        {
            // Template output is applied before the empty check, so a template that yields nothing
            // can still be replaced.
            if (model.CreateSubjectFromTemplate)
            {
                SetSubjectFromTemplate(model);
            }

            // Runs whether or not a template was used, followed by trimming.
            model.CheckEmptySubject();
            model.TrimSubject();
        }

        private static void CreateTag(NewTicketModel model, int newTicketId, tHdSection section)
        {
            // The tag is the section's prefix, the new id and the section's suffix; for example
            // prefix "[#", id 1234 and suffix "]" give "[#1234]".
            model.Ticket.sHdTicketMessageTag = section.sHdSectionMessageTagPrefix + newTicketId.ToString() + section.sHdSectionMessageTagSuffix;
        }

        private int CreateTicketBase(NewTicketModel model)
        {
            // The id is reserved before any insert so that the model, the tag and all child rows
            // can share it.
            int newTicketId = ticketRepository.GetNextId();
            model.SetNewTicketId(newTicketId);

            // in case requestedOnBehalf is not specified use the created by value. Do this always for created tickets
            model.SetRequestedForValue(model.Ticket.RequestedForPersonId);

            // Inserts the row only after the requested-for value is settled, so the insert carries
            // it.
            CreateBasic(model);
            return newTicketId;
        }

        private static void NullSystemColumnsNotSetOnProcess(NewTicketModel model, Dictionary<string, bool> filledSystemColumns)
        {
            // When the flag is false, every system column keeps whatever the model holds.
            if (model.NullColumnsNotSetOnProcess)
            {
                foreach (string columnName in filledSystemColumns.Keys)
                {
                    // Keys left false by PrepareColumns are cleared; for example, if the ticket
                    // type lists only sHdTicketDeviceCode, RelatedAccountId is set to null and the
                    // device code is kept.
                    if (filledSystemColumns[columnName] != true)
                    {
                        // Keys without a matching case, such as Objects, leave the ticket
                        // unchanged.
                        switch (columnName)
                        {
                            case "RelatedAccountId":
                                model.Ticket.RelatedAccountId = null;
                                break;
                            case "sHdTicketDeviceCode":
                                model.Ticket.sHdTicketDeviceCode = null;
                                break;
                            case "sHdTicketGroup":
                                model.Ticket.sHdTicketGroup = null;
                                break;
                        }
                    }
                }
            }
        }

        private static void PrepareColumns(NewTicketModel model, IEnumerable<tColumn> ticketTypeColumns, Dictionary<string, bool> filledSystemColumns, List<string> ticketTypeCustomColumns)
        {
            // Seeds the tracked system columns as not filled; only these keys can be marked true
            // below.
            filledSystemColumns.Add("RelatedAccountId", false);
            filledSystemColumns.Add("sHdTicketDeviceCode", false);
            filledSystemColumns.Add("Objects", false);

            // Column inspection happens only when unused columns are to be nulled; otherwise both
            // collections stay as Create passed them.
            if (model.NullColumnsNotSetOnProcess)
            {
                foreach (var column in ticketTypeColumns)
                {
                    switch (column.sTable)
                    {
                        case "tHdTicket":
                            // Ticket type columns on tHdTicket that are not tracked are ignored
                            // rather than added.
                            if (filledSystemColumns.ContainsKey(column.sColumn))
                            {
                                filledSystemColumns[column.sColumn] = true;
                            }
                            break;
                        case "tHdTicketCust":
                            ticketTypeCustomColumns.Add(column.sColumn);
                            break;
                        default:
                            // Any other table aborts creation with an exception before commit.
                            throw new ArgumentException($"New ticket: Custom column {column.sTable}.{column.sColumn} not supported.");
                    }
                }
            }
            else
            {
                ticketTypeCustomColumns = null;
            }
        }

        private void CreateInitialAct(NewTicketModel model)
        {
            // overwrite email from the ticket creator
            if (model.Ticket.liHdTicketUserPersonId != model.InitialActModel.ActAuthor.iPersonId)
            {
                // When requester, author and requested-for person are all distinct, the act is
                // addressed by a combined recipient string instead of a single person.
                if (model.Ticket.liHdTicketUserPersonId != model.Ticket.RequestedForPersonId)
                {
                    // A recipient already set on the act is used as the creator; otherwise the
                    // requester is loaded.
                    var ticketCreator = model.InitialActModel.ToPerson ?? personRepository.GetById(model.Ticket.liHdTicketUserPersonId);
                    var ticketRequestedFor = personRepository.GetById(model.Ticket.RequestedForPersonId);

                    // Each part is "email with name" via EmailModel when an email exists,
                    // otherwise just the name, or an empty string when the name is null too.
                    var creatorEmail = !string.IsNullOrEmpty(ticketCreator.sPersonEmail) ? new EmailModel(ticketCreator.sPersonEmail, ticketCreator.sPerson).ToString() : ticketCreator.sPerson ?? string.Empty;                    
                    var requestedForEmail = !string.IsNullOrEmpty(ticketRequestedFor.sPersonEmail) ? new EmailModel(ticketRequestedFor.sPersonEmail, ticketRequestedFor.sPerson).ToString() : ticketRequestedFor.sPerson ?? string.Empty;

                    // ToPerson is cleared so the act relies on ActTo, which holds creator and
                    // requested-for separated by "; ".
                    model.InitialActModel.ToPerson = null;
                    model.InitialActModel.ActTo = creatorEmail + "; " + requestedForEmail;
                }
            }
            else
            {
                // if Person and ActAuthor are same person, add RequestedFor person as receiver of the email
                if (model.InitialActModel.ToPerson == null && model.Ticket.liHdTicketUserPersonId != model.Ticket.RequestedForPersonId)
                {
                    // Adds the requested-for person as recipient only when no recipient was given
                    // and that person differs from the requester.
                    model.InitialActModel.ToPerson = personRepository.GetById(model.Ticket.RequestedForPersonId);
                }
            }

            // Passes the initial act model as settings as well, so the act service can read
            // further options from it.
            var initialAct = actService.Create(model.Ticket, model.InitialActModel.ActName, model.Description, model.InitialActModel.ActAuthor, model.InitialActModel.ToPerson,
                actKind: model.InitialActModel.ActKind,
                settings: model.InitialActModel
                );

            // save initial act into the ticket
            model.Ticket.liHdTicketStartingActId = initialAct.iActId;
        }

        private void CreateBasic(NewTicketModel model)
        {
            // The starting state is the section's state with new-ticket behavior, so the starting
            // state depends on the section.
            var status = ticketStateService.GetByBehaviorId(TicketStateBehavior.BehaviorId.NewTicket, model.Ticket.liHdTicketHdSectionId);
            // Set on the model as well so the later full updates keep the same state.
            model.Ticket.TicketStateId = status.id;

            // Only identity, section, SLA, impact, urgency, people, state and sample flag go into
            // the first insert; every other field comes from the later updates in Create.
            var ticketModel = new tHdTicket()
            {
                iHdTicketId = model.Ticket.iHdTicketId,
                liHdTicketHdSectionId = model.Ticket.liHdTicketHdSectionId,
                liHdTicketSlaId = model.Ticket.liHdTicketSlaId,
                Impact = model.Ticket.Impact,
                Urgency = model.Ticket.Urgency,
                liHdTicketUserPersonId = model.Ticket.liHdTicketUserPersonId,
                RequestedForPersonId = model.Ticket.RequestedForPersonId,
                TicketStateId = status.id,
                IsSample = model.Ticket.IsSample
            };
            ticketRepository.Create(ticketModel);
        }

        private void SetSubjectFromTemplate(NewTicketModel model)
        {
            // No template, or an empty one, leaves the subject as supplied.
            string? ticketNameTemplate = ticketService.GetTicketNameTemplate(model.Ticket.liHdTicketHdSectionId);
            if (string.IsNullOrEmpty(ticketNameTemplate))
                return;

            // Collects the text between each "[$" and "$]"; for "Fault [$Impact$] on [$SLAName$]"
            // the list is "Impact" and "SLAName", and the lazy match stops at the first "$]".
            List<string> placeholders = Regex.Matches(ticketNameTemplate, @"(?<=\[\$).*?(?=\$\])", RegexOptions.Singleline).Cast<Match>().Select(match => match.Value).ToList();
            var ticketSection = sectionRepository.GetById(model.Ticket.liHdTicketHdSectionId);
            // Language and time zone come from the section and are used to localize placeholder
            // values.
            var currentCulture = sectionService.GetLanguage(ticketSection);
            var timeZone = sectionService.GetTimeZoneWithFallback(ticketSection);

            foreach (string placeholder in placeholders.Where(x => !string.IsNullOrEmpty(x)))
            {
                // The wrapped form produced by TemplateExtensions.Wrap is the text that gets
                // replaced in the template.
                string placeholderTag = TemplateExtensions.Wrap(placeholder);

                // Any exception while resolving one placeholder removes its tag and moves on, so a
                // bad placeholder never stops ticket creation.
                try
                {

                    string placeholderValue = string.Empty;
                    if (placeholder.Contains("tHdTicketCust"))
                    {
                        // The column name is the second dot-separated part, so "tHdTicketCust.Col"
                        // reads the model's custom value for Col.
                        placeholderValue = customColumnsService.GetLocalizedValue(model.CustomColumns, placeholder.Split('.')[1], currentCulture, timeZone);
                    }
                    else if (placeholder.Contains("tPersonCust"))
                    {
                        // The column name is the third dot-separated part; a placeholder
                        // containing TicketRequester reads the requester, otherwise the
                        // requested-for person.
                        placeholderValue = customColumnsService.GetValueForEntity("tPersonCust", placeholder.Split('.')[2],
                            placeholder.Contains("TicketRequester") ? model.Ticket.liHdTicketUserPersonId : model.Ticket.RequestedForPersonId, currentCulture, timeZone)?.Value?.ToString();
                    }
                    else if (placeholder.Contains("tAccountCust"))
                    {
                        // Same person choice as above, but the value is read from that person's
                        // organization account.
                        placeholderValue = customColumnsService.GetValueForEntity("tAccountCust", placeholder.Split('.')[2],
                            personRepository.GetOrganization(placeholder.Contains("TicketRequester") ? model.Ticket.liHdTicketUserPersonId : model.Ticket.RequestedForPersonId).iAccountId, currentCulture, timeZone)?.Value?.ToString();
                    }
                    else
                    {
                        switch (placeholder)
                        {
                            // Each of these three maps the ticket's numeric value to the short
                            // localized label of its column value, or empty when none matches.
                            case "Impact": placeholderValue = columnValueService.LocalizedValues(this.columnRepository.GetId("tHdTicket", "Impact"), currentCulture.LCID)?.FirstOrDefault(x => x.iColumnValueId == model.Ticket.Impact)?.LocalizedColumnValueShort ?? string.Empty; break;
                            case "Urgency": placeholderValue = columnValueService.LocalizedValues(this.columnRepository.GetId("tHdTicket", "Urgency"), currentCulture.LCID)?.FirstOrDefault(x => x.iColumnValueId == model.Ticket.Urgency)?.LocalizedColumnValueShort ?? string.Empty; break;
                            case "Priority": placeholderValue = columnValueService.LocalizedValues(this.columnRepository.GetId("tHdTicket", "Priority"), currentCulture.LCID)?.FirstOrDefault(x => x.iColumnValueId == model.Ticket.Priority)?.LocalizedColumnValueShort ?? string.Empty; break;
                            case "Objects":
                                // With no linked objects the placeholder becomes an empty string.
                                if (!model.LinkedObjects.Any())
                                    break;
                                else
                                {
                                    placeholderValue = nodeRepository.GetById(model.LinkedObjects.First())?.txtName ?? string.Empty;
                                    // Only the first object is named; when more are linked, a
                                    // comma and the localized dots are appended.
                                    placeholderValue = model.LinkedObjects.Count() > 1 ? placeholderValue += $", {Localization.Dots}" : placeholderValue;
                                    break;
                                }
                            case "ObjectsPath":
                                if (!model.LinkedObjects.Any())
                                    break;
                                else
                                {
                                    var node = nodeRepository.GetById(model.LinkedObjects.First());
                                    // Builds the first object's path plus its name, joined with a
                                    // slash.
                                    string fullPath = (node?.txtPath) + @"/" + (node?.txtName);

                                    if (fullPath.Length > 500)
                                    {
                                        string[] pathParts = fullPath.Split('/');
                                        for (int i = 0; i < pathParts.Length; i++)
                                        {
                                            // Drops leading path segments one at a time, prefixed
                                            // by the dots, until the result is at most 500
                                            // characters; the last pass leaves only the dots, so a
                                            // value is always found.
                                            fullPath = Localization.Dots + string.Join("/", pathParts.Skip(i + 1));
                                            if (fullPath.Length <= 500)
                                            {
                                                placeholderValue = fullPath;
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        placeholderValue = fullPath;
                                    }

                                    placeholderValue = model.LinkedObjects.Count() > 1 ? placeholderValue += $", {Localization.Dots}" : placeholderValue;
                                    break;
                                }
                            // A missing account id is looked up as its default value, and an
                            // unknown account yields an empty string.
                            case "RelatedAccountId": placeholderValue = accountRepository.GetById(model.Ticket.RelatedAccountId.GetValueOrDefault())?.sAccount ?? string.Empty; break;
                            case "TicketRequesterName": placeholderValue = model.Ticket.sHdTicketUser; break;
                            case "TicketRequesterDepartment": placeholderValue = model.Ticket.sHdTicketUserDepartment ?? string.Empty; break;
                            case "TicketRequesterAccountName": placeholderValue = model.Ticket.sHdTicketUserCompany ?? string.Empty; break;
                            case "TicketRequestedForName": placeholderValue = this.personRepository.GetById(model.Ticket.RequestedForPersonId).sPerson; break;
                            case "TicketRequestedForDepartment": placeholderValue = this.personRepository.GetById(model.Ticket.RequestedForPersonId).sPersonDepartment ?? string.Empty; break;
                            case "TicketRequestedForAccountName": placeholderValue = this.personRepository.GetOrganization(model.Ticket.RequestedForPersonId).sAccount ?? string.Empty; break;
                            case "SLAName": placeholderValue = this.slaRepository.GetById(model.Ticket.liHdTicketSlaId).sSla; break;
                            // Any other name is read by reflection as a tHdTicket property; an
                            // unknown name makes GetProperty return null, the call throws, and the
                            // catch removes the tag.
                            default: placeholderValue = model.Ticket.GetType().GetProperty(placeholder).GetValue(model.Ticket)?.ToString() ?? string.Empty; break;
                        }
                    }

                    ticketNameTemplate = ticketNameTemplate.Replace(placeholderTag, placeholderValue);
                }
                catch (Exception)
                {
                    ticketNameTemplate = ticketNameTemplate.Replace(placeholderTag, string.Empty);
                }
            }

            // A template that ends up empty or whitespace is replaced by the localized substitute
            // name.
            model.Ticket.sHdTicket = string.IsNullOrWhiteSpace(ticketNameTemplate) ? Localization.ReplacementOfEmptyTicketName : ticketNameTemplate;
        }

        private void AutoAssignSolver(NewTicketModel model, int newTicketId)
        {
            // A result of 0 means no single solver was found, and the ticket is then left as it
            // is.
            int solverGroupId = sectionRepository.GetOnlySolverId(newTicketId, model.Ticket.liHdTicketHdSectionId);
            if(solverGroupId != 0 )
            {
                // The change is made as the system person and ignores required columns, so
                // auto-assignment cannot fail on incomplete tickets.
                changeSolverService.Change(newTicketId, solverGroupId, -1, null, null, personRepository.GetSystem().iPersonId, Ticket.ChangeSolverFlags.IgnoreRequiredColumns);
            }
        }

        private void CheckRequestedForValue(NewTicketModel model)
        {
            // The requested-for person becomes a participant only when different from the
            // requester.
            if (model.Ticket.liHdTicketUserPersonId != model.Ticket.RequestedForPersonId)
            {
                var requestedParticipants = new List<TicketRequestParticipant>() { new TicketRequestParticipant() { PersonId = model.Ticket.RequestedForPersonId, TicketId = model.Ticket.iHdTicketId } };
                ticketParticipantRepository.Add(requestedParticipants);
            }
        }

        private void InsertToMainSolverServiceUsage(NewTicketModel model)
        {
            if (model.InsertToMainSolverServiceUsage)
            {
                // Usage is recorded for the current person, not for the ticket's requester or act
                // author.
                personRepository.InsertToMainSolverServiceUsage(currentPersonService.Get().iPersonId, model.Ticket.liHdTicketHdSectionId);
            }
        }
    }
}
