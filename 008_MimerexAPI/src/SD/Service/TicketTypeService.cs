/*
 * Returns the localized process columns of a ticket type, and evaluates the related-ticket rules
 * of a ticket's state to create one related ticket per rule. Rule evaluation runs only when the
 * advanced workflow is activated, and it creates each ticket in its own transaction. Failures are
 * collected into an HTML list that the system person posts on the main ticket as an act. An
 * instance-level stack of ticket ids caps how deeply evaluations may nest on one instance. The
 * factory calls SyncContext with its context before resolving the service from the provider.
 */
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
using Mimerex.Context.Configuration;
using Mimerex.Context.DB;
using Microsoft.Extensions.DependencyInjection;
using System.Globalization;
using System.Net;
using System.Text;

namespace Mimerex.API.SD.Service
{
    internal class TicketTypeService : ServiceBase, ITicketTypeService
    {
        /// <summary>
        /// The number of evaluations that may be in progress at once on one instance; once the
        /// stack reaches this count, a further call returns without doing anything.
        /// </summary>
        public const int MaxEvaluateTicketRulesRecursionDepth = 5;

        private readonly IDbContext dbContext;
        private readonly ITicketTypeRepository ticketTypeRepository;
        private readonly ICurrentPersonService currentPersonService;
        private readonly ITicketRepository ticketRepository;
        private readonly IRelatedTicketRuleService relatedTicketRuleService;
        private readonly IRelatedTicketRuleRepository relatedTicketRuleRepository;
        private readonly IActService actService;
        private readonly IPersonRepository personRepository;
        private readonly IPropertyRepository propertyRepository;
        private readonly IActivationKeyService activationKeyService;
        private readonly ITicketStateRepository ticketStateRepository;
        private readonly ITenantLogService tenantLogService;

        // Stack is needed to control or stop endless recursion when creating related tickets.
        private readonly Stack<int> ActualEvaluateTicketRulesStack = new();

        public TicketTypeService(
            IDbContext dbContext,
            ITicketTypeRepository ticketTypeRepository,
            ICurrentPersonService currentPersonService,
            ITicketRepository ticketRepository,
            IRelatedTicketRuleService relatedTicketRuleService,
            IRelatedTicketRuleRepository relatedTicketRuleRepository,
            IActService actService,
            IPersonRepository personRepository,
            IPropertyRepository propertyRepository,
            IActivationKeyService activationKeyService,
            ITicketStateRepository ticketStateRepository,
            ITenantLogService tenantLogService)
        {
            this.dbContext = dbContext;
            this.ticketTypeRepository = ticketTypeRepository;
            this.currentPersonService = currentPersonService;
            this.ticketRepository = ticketRepository;
            this.relatedTicketRuleService = relatedTicketRuleService;
            this.relatedTicketRuleRepository = relatedTicketRuleRepository;
            this.actService = actService;
            this.personRepository = personRepository;
            this.propertyRepository = propertyRepository;
            this.activationKeyService = activationKeyService;
            this.ticketStateRepository = ticketStateRepository;
            this.tenantLogService = tenantLogService;
        }

        public IEnumerable<TicketProcessColumnModel> GetColumns(int ticketTypeId, CultureInfo culture = null)
        {
            // An explicit culture wins; otherwise the current person's locale id picks the
            // language. The Select is deferred, so the models are built as the caller enumerates
            // them.
            int lcid = culture is not null ? culture.LCID : currentPersonService.GetLocaleId();
            var columns = ticketTypeRepository.GetLocalizedColumns(ticketTypeId, lcid);
            return columns.Select(col =>
                new TicketProcessColumnModel
                {
                    Column = col
                });
        }

        public void EvaluateRelatedTicketRules(int ticketId, bool forNewStateInsteadOfCurrent = false)
        {
            Log.Trace("{TicketId} {ForNewStateInsteadOfCurrent}", ticketId, forNewStateInsteadOfCurrent);
            // Both early returns come before the Push below and leave the stack unchanged; with 5
            // ids already pushed, a sixth nested call stops here.
            if (ActualEvaluateTicketRulesStack.Count >= MaxEvaluateTicketRulesRecursionDepth)
            {
                return;
            }

            if (!activationKeyService.IsSDAdvancedWorkflowActivated())
            {
                return;
            }

            var ticket = ticketRepository.GetById(ticketId)
                         ?? throw new ArgumentException($"Ticket with ID {ticketId} does not exist.");

            // With forNewStateInsteadOfCurrent set, the rules come from the state with the
            // NewTicket behavior found for this ticket rather than from its stored TicketStateId.
            var ticketStateId = forNewStateInsteadOfCurrent
                ? ticketStateRepository.GetIdWithNullType(TicketStateBehavior.BehaviorId.NewTicket, ticketId)
                : ticket.TicketStateId;

            var relatedTicketRules = relatedTicketRuleRepository.GetAllByStateId(ticketStateId, includeResolvedRulesForClosedState: false);
            var notCreatedTemplates = new List<string>();
            // Exceptions from the scope and from CreateTicket are caught inside the loop, so they
            // do not skip the Pop that follows it.
            ActualEvaluateTicketRulesStack.Push(ticketId);
            foreach (var rule in relatedTicketRules)
            {
                try
                {
                    // Each rule gets its own scope and transaction. A rule whose CreateTicket
                    // throws never reaches CommitTransaction, while tickets from earlier rules are
                    // already committed.
                    using (var scope = dbContext.GetScope())
                    {
                        scope.BeginTransaction(null, true);
                        this.relatedTicketRuleService.CreateTicket(rule, ticket);
                        scope.CommitTransaction();
                    }
                }
                catch (Exception e)
                {
                    // The message and the template name are HTML-encoded before they go into the
                    // list item, so their characters cannot change the act's markup.
                    notCreatedTemplates.Add($"<li title=\"{WebUtility.HtmlEncode(e.Message)}\">{WebUtility.HtmlEncode(rule.TicketTemplate.Name)}</li>");
                    tenantLogService.GetDiagnosticsLogger().Error(e, $"Error during automatic ticket creation by template {rule.TicketTemplate.Name}. Main ticket ID {ticket.iHdTicketId} ({ticket.sHdTicket}).");
                }
            }
            ActualEvaluateTicketRulesStack.Pop();

            LogNotCreatedTemplates(ticketId, notCreatedTemplates);
        }

        /// <summary>
        /// Does nothing for an empty list. Otherwise the text is the localized heading, the items
        /// inside one ul element and the localized causes, passed through HtmlUtils.AddHtmlTags.
        /// The act is posted with the system person as author, kind Other and IgnoreRights set.
        /// </summary>
        private void LogNotCreatedTemplates(int ticketId, List<string> notCreatedTemplates)
        {
            if (notCreatedTemplates.Any())
            {
                var actContent = new StringBuilder(Localization.RequestsFromFollowingTemplatesWereNotCreated);
                actContent.AppendLine("<ul>");
                foreach (var missingTemplate in notCreatedTemplates)
                {
                    actContent.AppendLine(missingTemplate);
                }
                actContent.AppendLine("</ul>");
                actContent.AppendLine(Localization.PossibleCauses);
                actService.Create(ticketId, Localization.WarningAutomaticRequestCreation,
                    new HtmlTextModel(HtmlUtils.AddHtmlTags(propertyRepository, actContent.ToString())), personRepository.GetSystem(), null, actKind: tActKind.ActKind.Other,
                    settings: new ActCreateSettings { IgnoreRights = true });
            }
        }
    }

    internal class TicketTypeServiceFactory(IServiceProvider serviceProvider, IDbContext dbContext, IDbContextProvider dbContextProvider) : ITicketTypeServiceFactory
    {
        public ITicketTypeService CreateTicketTypeService()
        {
            dbContextProvider.SyncContext(dbContext);
            return serviceProvider.GetRequiredService<ITicketTypeService>();
        }
    }
}
