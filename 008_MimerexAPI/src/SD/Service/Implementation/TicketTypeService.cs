/*
 * Provides a ticket type's localized process columns and runs the related-ticket rules of a
 * ticket's state, creating a ticket from each rule's template. Rule evaluation requires the
 * advanced workflow activation. It is also guarded by a per-instance stack of ticket ids that caps
 * how deeply evaluations can nest. Each rule runs in its own transaction. Failures are logged and
 * gathered into an HTML list that is posted to the ticket as a system act.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Mimerex.API.Common.Enumeration;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Model.Identifiers;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using System.Text;
using static Mimerex.API.Common.Model.Database.tActKind;

namespace Mimerex.API.SD.Service.Implementation
{
    class TicketTypeService : ServiceBase, ITicketTypeService
    {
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

        /// <summary>
        /// Nesting limit for EvaluateRelatedTicketRules: with five evaluations already under way on
        /// this instance, a further call returns without doing anything.
        /// </summary>
        public const int MaxEvaluateTicketRulesRecursionDepth = 5; // Arbitrary number, should be enough for all use cases
        /// <summary>
        /// Holds the ids of tickets whose rules are being evaluated on this instance, and its Count
        /// is the current nesting depth; it is shared by every call on the instance.
        /// </summary>
        private readonly Stack<int> ActualEvaluateTicketRulesStack = new Stack<int>();

        public TicketTypeService(IDbContext dbContext,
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
            // An explicit culture takes priority; otherwise the current person's locale id is
            // used.
            int localeId = culture != null ? culture.LCID : currentPersonService.GetLocaleId();
            // The Select projection is deferred, so each column is wrapped only when the result is
            // enumerated.
            return ticketTypeRepository.GetLocalizedColumns(ticketTypeId, localeId).Select((vColumnLoc col) =>
            {
                return new TicketProcessColumnModel
                {
                    Column = col
                };
            });
        }

        public void EvaluateRelatedTicketRules(int ticketId, bool forNewStateInsteadOfCurrent = false)
        {
            Log.Trace("{TicketId} {ForNewStateInsteadOfCurrent}", ticketId, forNewStateInsteadOfCurrent);

            // Checked before anything else, so a call past the limit does no lookups and posts no
            // warning.
            if (ActualEvaluateTicketRulesStack.Count >= MaxEvaluateTicketRulesRecursionDepth)
            {
                return;
            }

            if (!this.activationKeyService.IsSDAdvancedWorkflowActivated())
            {
                return;
            }

            // A missing ticket throws ArgumentException before any rule runs.
            tHdTicket ticket = this.ticketRepository.GetById(ticketId)
                ?? throw new System.ArgumentException($"Ticket with ID {ticketId} does not exist.");

            // With forNewStateInsteadOfCurrent set, the rules come from the state with the
            // new-ticket behavior for this ticket instead of the ticket's stored state.
            int ticketStateId = forNewStateInsteadOfCurrent ? this.ticketStateRepository.GetIdWithNullType(TicketStateBehavior.BehaviorId.NewTicket, ticketId) : ticket.TicketStateId;

            IEnumerable<RelatedTicketRuleModel> rules = this.relatedTicketRuleRepository.GetAllByStateId(ticketStateId, forDirectStateOnly: true);

            List<string> notCreatedTemplatesUI = new List<string>();
            // Pushed only after the checks and the rule lookup, so an early return or throw leaves
            // the stack unchanged. Rule failures are caught inside the loop, so the matching Pop
            // is reached.
            ActualEvaluateTicketRulesStack.Push(ticketId);
            foreach (RelatedTicketRuleModel rule in rules)
            {
                try
                {
                    // One scope and transaction per rule, so a failing rule does not undo tickets
                    // already created by earlier rules.
                    using (IConnectionScope scope = this.dbContext.GetScope())
                    {
                        scope.BeginTransaction(checkForTransment: true);
                        this.relatedTicketRuleService.CreateTicket(rule, ticket);
                        scope.CommitTransaction();
                    }
                }
                catch (System.Exception ex)
                {
                    // Both the error text and the template name are HTML-encoded because they are
                    // placed into the markup of the warning message.
                    notCreatedTemplatesUI.Add($"<li title=\"{System.Net.WebUtility.HtmlEncode(ex.Message)}\">{System.Net.WebUtility.HtmlEncode(rule.TicketTemplate.Name)}</li>");

                    this.tenantLogService.GetDiagnosticsLogger().Error(ex, $"Error during automatic ticket creation by template {rule.TicketTemplate.Name}. Main ticket ID {ticket.iHdTicketId} ({ticket.sHdTicket}).");
                }
            }
            ActualEvaluateTicketRulesStack.Pop();

            // Runs after the Pop, once per evaluation, and posts nothing when every rule
            // succeeded.
            this.LogNotCreatedTemplates(ticketId, notCreatedTemplatesUI);
        }

        private void LogNotCreatedTemplates(int ticketId, List<string> notCreatedTemplates)
        {
            if (notCreatedTemplates.Any())
            {
                StringBuilder sb = new StringBuilder(Mimerex.API.Resources.Localization.RequestsFromFollowingTemplatesWereNotCreated);
                sb.AppendLine("<ul>");
                foreach (string template in notCreatedTemplates)
                {
                    sb.AppendLine(template);
                }
                sb.AppendLine("</ul>");
                sb.AppendLine(Mimerex.API.Resources.Localization.PossibleCauses);

                string sMessage = HtmlUtils.AddHtmlTags(this.propertyRepository, sb.ToString());
                // Posted by the system person as an act of kind Other, with rights checks ignored,
                // so it is created whatever the acting user's rights are.
                this.actService.Create(ticketId,
                    Mimerex.API.Resources.Localization.WarningAutomaticRequestCreation,
                    new HtmlTextModel(sMessage),
                    this.personRepository.GetSystem(),
                    null,
                    ActKind.Other,
                    new ActCreateSettings() { IgnoreRights = true });
            }
        }
    }
}
