/*
 * Builds, checks and saves the admin form for a rule that creates a related ticket from a ticket
 * in a given process state. CreateAsync loads a stored rule or starts a new one for the state,
 * then LoadHelpersAsync fills the lookups (process states, template variables, copyable columns,
 * requester columns) and works out the radio modes from the stored data. For a posted form, the
 * second constructor wraps the bound view model, Validate adds model errors, and CreateOrUpdate
 * saves the rule, rewrites its description HTML and then replaces its set of copied columns.
 * ParentFormColumns is shared by every step: those columns are shown as radio choices rather than
 * in the field list, and on save they are merged back into the copied column ids.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD;
using Mimerex.API.SD.Model;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Mappers.SD;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.SD;
using Mimerex.WebApp.Service.SD.FormEditor.Interfaces;
using Mimerex.WebApp.Service.SD.Interfaces;
using Mimerex.WebApp.Service.SD.Ticket;
using Mimerex.WebApp.ViewModels.Admin.Process;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Rendering;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Models.Processes
{
    public class RelatedTicketRuleModel
    {
        private IRelatedTicketRuleService relatedTicketRuleService;
        private INewTicketSectionFormService sectionFormService;
        private IFormEditorService formEditorService;
        /// <summary>
        /// Shared state: every method reads or writes this view model, so the constructors and
        /// CreateAsync must set it before any other call.
        /// </summary>
        public RelatedTicketRuleViewModel ViewModel { get; set; }

        public RelatedTicketRuleModel(IRelatedTicketRuleService relatedTicketRuleService, INewTicketSectionFormService sectionFormService, IFormEditorService formEditorService)
        {
            this.relatedTicketRuleService = relatedTicketRuleService;
            this.sectionFormService = sectionFormService;
            this.formEditorService = formEditorService;
        }

        /// <summary>
        /// Returns this instance so the caller can await and use it in one expression. A null
        /// ruleId starts a new rule attached to stateId with no template. Otherwise the stored
        /// rule's own state is used.
        /// </summary>
        public async Task<RelatedTicketRuleModel> CreateAsync(int stateId, int? ruleId, CancellationToken cancellationToken)
        {
            RelatedTicketRule rule = new RelatedTicketRule();
            ViewModel = new RelatedTicketRuleViewModel();

            if (ruleId.HasValue)
            {
                rule = relatedTicketRuleService.GetById(ruleId.Value);
                ViewModel = rule.ToRelatedTicketRuleViewModel();
            }
            else
            {
                ViewModel = new RelatedTicketRuleViewModel
                {
                    TicketStateId = stateId,
                    TicketTemplateId = 0,
                    requesterMode = RelatedTicketRuleViewModel.RequesterModeForView.SourceRequestField
                };

                ViewModel.RelationCompositeId = TicketRelationService.GetCompositeId(2, 2);
                ViewModel.requesterMode = RelatedTicketRuleViewModel.RequesterModeForView.SourceRequestField;
            }
            // Stores the state the rule was loaded with next to TicketStateId, which the form can
            // change.
            ViewModel.OriginalTicketStateId = ViewModel.TicketStateId;
            await LoadHelpersAsync(cancellationToken);
            return this;
        }

        /// <summary>
        /// Used for posted forms: it takes the model-bound view model instead of loading one, and
        /// is followed by Validate and CreateOrUpdate.
        /// </summary>
        public RelatedTicketRuleModel(RelatedTicketRuleViewModel viewModel, IRelatedTicketRuleService relatedTicketRuleService, INewTicketSectionFormService sectionFormService)
        {
            ViewModel = viewModel;
            this.relatedTicketRuleService = relatedTicketRuleService;
            this.sectionFormService = sectionFormService;
        }

        /// <summary>
        /// Needs TicketStateId, TicketTemplateId and Id already set on ViewModel. Modes set to
        /// Custom here can later be overridden to Source by SetRadioModesFromParentFormColumns, so
        /// the order of steps matters.
        /// </summary>
        public async Task LoadHelpersAsync(CancellationToken cancellationToken)
        {
            Database.TicketState ticketState = Database.TicketState.Get(ViewModel.TicketStateId);
            // A state with no ticket type falls back to type 0 for every lookup below.
            int ticketTypeId = ticketState.TicketTypeId ?? 0;

            ViewModel.ProcessName = ProcessModel.GetProcessName(ticketTypeId);
            ViewModel.TicketTypeSectionIds = new ProcessRepository().GetSectionUsage(ticketTypeId);
            ViewModel.StateName = ticketState._TicketState;

            // Marks the rule's current state as selected so the dropdown opens on it.
            ViewModel.ProcessStates = Mimerex.API.SD.TicketState.GetFromProcess(ticketTypeId)
                                          .Select(state => new SelectListItem
                                          {
                                              Selected = state.id == ViewModel.TicketStateId,
                                              Value = state.id.ToString(),
                                              Text = state._TicketState
                                          });

            // New rules carry template id 0, so template details and the permission check run only
            // once a template is chosen.
            if (ViewModel.TicketTemplateId > 0)
            {
                var template = new TicketTemplateRepository().GetById(ViewModel.TicketTemplateId);
                ViewModel.TemplateSectionId = template.HdSectionId;
                ViewModel.UserCanManageTemplate = CanManageTemplateSection(ViewModel.TemplateSectionId);
            }

            if (!string.IsNullOrEmpty(ViewModel.TicketDescriptionTemplate))
            {
                ViewModel.initialMessageDescription = RelatedTicketRuleViewModel.RadioModeForView.Custom;
            }

            // Stays enabled if the form already had it enabled, even when the name template is
            // empty.
            ViewModel.TicketNameTemplateEnabled = (!string.IsNullOrEmpty(ViewModel.TicketNameTemplate) || ViewModel.TicketNameTemplateEnabled);

            ViewModel.TicketNameVariables = await new MessageTemplateVariableHelper(sectionFormService, formEditorService).GetAsync(ticketTypeId, null, MessageTemplateVariableHelper.MessageTemplateEventType.RelatedTicketRule, cancellationToken);
            // Both properties hold the same items, so the nested Description entry added below can
            // be reached from either one.
            ViewModel.TicketDescriptionVariables = ViewModel.TicketNameVariables;

            var descriptionVariable = new NestedDropdownListItem("[$@Description$]", Resources.Localization.Description);
            // Adds the [$@Description$] variable inside the group whose text is the localized
            // Request label.
            ViewModel.TicketDescriptionVariables.FirstOrDefault(m => m.Text == Resources.Localization.Request).NestedList.Add(descriptionVariable);

            if (!string.IsNullOrEmpty(ViewModel.TicketNameTemplate) && ViewModel.TicketNameTemplateEnabled)
            {
                ViewModel.requestNameMode = RelatedTicketRuleViewModel.RadioModeForView.Custom;
            }

            // The flags on these columns come from the repository for this template and rule, e.g.
            // ToCopy marks the columns the saved rule copies.
            ViewModel.CopyColumns = GetColumnsByTemplate(ticketTypeId, ViewModel.TicketTemplateId, ViewModel.Id);
            var copiedColumns = ViewModel.CopyColumns.Where(c => c.ToCopy);
            // Lists only ordinary fields. For example, selected titles Priority and Category plus
            // a selected sHdTicket give "Priority, Category", because sHdTicket is a parent-form
            // column.
            ViewModel.CopyColumnsPreview = string.Join(", ",
                                                       copiedColumns.Where(c => !ParentFormColumns.Contains(c.ColumnName))
                                                       .Select(c => c.Title));

            if (!string.IsNullOrEmpty(ViewModel.CopyColumnsPreview))
            {
                ViewModel.ticketFieldsMode = RelatedTicketRuleViewModel.RadioModeForView.Custom;
            }

            // Runs after the Custom defaults above, so a copied parent-form column switches its
            // radio to Source.
            SetRadioModesFromParentFormColumns(ViewModel.CopyColumns.Where(c => ParentFormColumns.Contains(c.ColumnName)));

            // The SQL condition editor gets the same variables with the template markers and table
            // prefixes removed.
            ViewModel.SqlConditionVariables = PrepareForSql(ViewModel.TicketNameVariables);
            ViewModel.ColumnsSelectList = PrepareColumnsSelectList(ticketTypeId);
        }

        /// <summary>
        /// Each copied parent-form column sets its radio to Source. Solver and solver group share
        /// solverMode and differ only in their checkbox. For description and attachments that are
        /// not copied, a saved rule (Id set) that is not in Custom mode falls back to Target, while
        /// a new rule keeps its defaults.
        /// </summary>
        private void SetRadioModesFromParentFormColumns(IEnumerable<RelatedTicketRuleColumnViewModel> parentFormColumns)
        {
            // True only when the column appears in the list and is marked for copying.
            bool IsActiveOnRelatedRule(string columnName) =>
                parentFormColumns.Any(c => c.ColumnName == columnName && c.ToCopy);

            if (IsActiveOnRelatedRule("sHdTicket"))
            {
                ViewModel.requestNameMode = RelatedTicketRuleViewModel.RadioModeForView.Source;
            }

            if (IsActiveOnRelatedRule("liHdTicketSolverPersonId"))
            {
                ViewModel.solverMode = RelatedTicketRuleViewModel.RadioModeForView.Source;
                ViewModel.CopySolverFromSourceTicket = true;
            }

            if (IsActiveOnRelatedRule("SolverGroupRoleId"))
            {
                ViewModel.solverMode = RelatedTicketRuleViewModel.RadioModeForView.Source;
                ViewModel.CopySolverGroupFromSourceTicket = true;
            }

            if (IsActiveOnRelatedRule("@Description"))
            {
                ViewModel.initialMessageDescription = RelatedTicketRuleViewModel.RadioModeForView.Source;
            }
            else if (ViewModel.Id.HasValue && ViewModel.initialMessageDescription != RelatedTicketRuleViewModel.RadioModeForView.Custom)
            {
                ViewModel.initialMessageDescription = RelatedTicketRuleViewModel.RadioModeForView.Target;
            }

            if (IsActiveOnRelatedRule("@Attachments"))
            {
                ViewModel.initialMessageAttachments = RelatedTicketRuleViewModel.RadioModeForView.Source;
            }
            else if (ViewModel.Id.HasValue && ViewModel.initialMessageAttachments != RelatedTicketRuleViewModel.RadioModeForView.Custom)
            {
                ViewModel.initialMessageAttachments = RelatedTicketRuleViewModel.RadioModeForView.Target;
            }
        }

        /// <summary>
        /// Adds errors instead of throwing, and runs every check so that all problems are reported
        /// together.
        /// </summary>
        public void Validate(ModelStateDictionary modelState)
        {
            if (ViewModel.TicketTemplateId <= 0)
            {
                modelState.AddModelError("TicketTemplateId", Resources.Localization.FillInThisField);
            }

            if (ViewModel.TicketNameTemplateEnabled && string.IsNullOrEmpty(ViewModel.TicketNameTemplate))
            {
                modelState.AddModelError("TicketNameTemplate", Resources.Localization.FillInThisField);
            }

            // Source mode needs at least one of the two checkboxes, or nothing would be copied.
            if (ViewModel.solverMode == RelatedTicketRuleViewModel.RadioModeForView.Source
                && !ViewModel.CopySolverFromSourceTicket
                && !ViewModel.CopySolverGroupFromSourceTicket)
            {
                modelState.AddModelError("solverMode", Resources.Localization.SelectAtLeastOneChoice);
            }

            // Reads the posted JSON rather than CopyColumns. A null value counts as an empty list,
            // and parent-form columns do not count as a selected field.
            if (ViewModel.ticketFieldsMode == RelatedTicketRuleViewModel.RadioModeForView.Custom)
            {
                var copyColumns = JsonConvert.DeserializeObject<List<RelatedTicketRuleColumnViewModel>>(ViewModel.CopyColumnsJson ?? "[]");

                if (!copyColumns.Any(c => c.ToCopy && !ParentFormColumns.Contains(c.ColumnName)))
                {
                    modelState.AddModelError("ticketFieldsMode", Resources.Localization.SelectAtLeastOneChoice);
                }
            }

            // Each requester mode needs its own id. Any other mode value is reported as an error
            // on requesterMode.
            switch (ViewModel.requesterMode)
            {
                case RelatedTicketRuleViewModel.RequesterModeForView.SourceRequestField:
                    if (!ViewModel.RequesterColumnId.HasValue)
                    {
                        modelState.AddModelError("RequesterColumnId", Resources.Localization.FillInThisField);
                    }
                    break;
                case RelatedTicketRuleViewModel.RequesterModeForView.SpecificRequester:
                    if (!ViewModel.RequesterPersonId.HasValue)
                    {
                        modelState.AddModelError("RequesterPersonId", Resources.Localization.FillInThisField);
                    }
                    break;
                default:
                    modelState.AddModelError("requesterMode", Resources.Localization.FillInThisField);
                    break;
            }

            // Runs the condition through the service. Any exception's message becomes the error
            // shown for SqlCondition.
            try
            {
                relatedTicketRuleService.RunRelatedTicketRuleTestQuery(ViewModel.SqlCondition);
            }
            catch (Exception ex)
            {
                modelState.AddModelError("SqlCondition", ex.Message);
            }
        }

        /// <summary>
        /// Returns a new sequence with the column id appended, or the input unchanged when the
        /// lookup gives an id of 0 or less.
        /// </summary>
        private IEnumerable<int> AddSourceColumn(string columnName, string tableName, IEnumerable<int> cols)
        {
            int columnId = tColumn.GetId(columnName, tableName);
            if (columnId > 0)
            {
                return cols.Append(columnId);
            }

            return cols;
        }

        /// <summary>
        /// Order matters: the templates are cleared and cleaned first, the rule is saved to get its
        /// id, the description is rewritten with that id and saved again, and the copied columns
        /// are replaced last.
        /// </summary>
        public void CreateOrUpdate()
        {
            // The rule is mapped before the clearing below, so each template is cleared on both
            // the rule and the view model.
            RelatedTicketRule rule = ViewModel.ToRelatedTicketRule();

            if (ViewModel.initialMessageDescription != RelatedTicketRuleViewModel.RadioModeForView.Custom)
            {
                ViewModel.TicketDescriptionTemplate = null;
                rule.TicketDescriptionTemplate = null;
            }

            // The name template is kept only when the name mode is Custom and the template is
            // enabled.
            if (ViewModel.requestNameMode != RelatedTicketRuleViewModel.RadioModeForView.Custom || !ViewModel.TicketNameTemplateEnabled)
            {
                ViewModel.TicketNameTemplate = null;
                rule.TicketNameTemplate = null;
            }

            if (!string.IsNullOrEmpty(rule.TicketDescriptionTemplate))
            {
                rule.TicketDescriptionTemplate = rule.TicketDescriptionTemplate.StripJavaScript(true);
            }

            // Returns the rule's id, new or existing, and the later steps need it.
            int ruleId = relatedTicketRuleService.UpdateOrCreate(rule);
            ViewModel.Id = ruleId;

            // The images in the description are stored against the rule id, so this step can only
            // run after the first save. The result is wrapped in a styled div, its document ids
            // are recorded, and the rule is saved again.
            if (!string.IsNullOrEmpty(rule.TicketDescriptionTemplate))
            {
                ViewModel.TicketDescriptionTemplate = $"<div style=\"{DbProperty.ServiceDesk_HtmlStyle}\">" + tAct.SaveImagesFromStore(ViewModel.TicketDescriptionTemplate, ViewModel.UniqueUploadId, "RelatedTicketRuleId", ruleId, tAct.HtmlObjectType.RelatedTicketRule, rule, null) + "</div>";
                rule.TicketDescriptionTemplate = ViewModel.TicketDescriptionTemplate;
                relatedTicketRuleService.UpdateDocumentTableIds(ruleId, ViewModel.TicketDescriptionTemplate);
                relatedTicketRuleService.UpdateOrCreate(rule);
            }

            IEnumerable<int> columnsToCopyIds = Enumerable.Empty<int> ();
            // Uses the posted JSON. A null value gives an empty list.
            List<RelatedTicketRuleColumnViewModel> copiedColumns = JsonConvert.DeserializeObject<List<RelatedTicketRuleColumnViewModel>>(ViewModel.CopyColumnsJson ?? "[]");
            IEnumerable<int> selectedColumns = copiedColumns.Where(viewModel => viewModel.ToCopy).Select(viewModel => viewModel.ColumnId);

            IEnumerable<int> parentColumns = Enumerable.Empty<int>();
            // Each radio set to Source adds the matching ticket column to the copy list.
            if (ViewModel.solverMode == RelatedTicketRuleViewModel.RadioModeForView.Source)
            {
                if (ViewModel.CopySolverFromSourceTicket)
                {
                     parentColumns = AddSourceColumn("liHdTicketSolverPersonId", "tHdTicket", parentColumns);
                }
                if (ViewModel.CopySolverGroupFromSourceTicket)
                {
                    parentColumns = AddSourceColumn("SolverGroupRoleId", "tHdTicket", parentColumns);
                }
            }

            if (ViewModel.requestNameMode == RelatedTicketRuleViewModel.RadioModeForView.Source)
            {
                parentColumns = AddSourceColumn("sHdTicket", "tHdTicket", parentColumns);
            }

            if (ViewModel.initialMessageDescription == RelatedTicketRuleViewModel.RadioModeForView.Source)
            {
                parentColumns = AddSourceColumn("@Description", "tHdTicket", parentColumns);
            }

            if (ViewModel.initialMessageAttachments == RelatedTicketRuleViewModel.RadioModeForView.Source)
            {
                parentColumns = AddSourceColumn("@Attachments", "tHdTicket", parentColumns);
            }

            // The ordinary field list counts only in Custom mode. Parent-form columns are saved in
            // either mode.
            if (ViewModel.ticketFieldsMode != RelatedTicketRuleViewModel.RadioModeForView.Custom)
            {
                selectedColumns = Enumerable.Empty<int>();
            }

            // Distinct keeps the first occurrence, e.g. selected {10, 42} and parent {42, 7} give
            // {10, 42, 7}.
            columnsToCopyIds = selectedColumns.Concat(parentColumns).Distinct();
            relatedTicketRuleService.UpdateColumns(ruleId, columnsToCopyIds);
        }

        /// <summary>
        /// The requester and solver person columns come first, then the suggested columns of type
        /// "user" sorted by title with the current person's culture, comparing case. A saved
        /// requester column missing from the list is appended so the dropdown can still show it.
        /// </summary>
        private IEnumerable<SelectListItem> PrepareColumnsSelectList(int ticketTypeId)
        {
            tColumn personColumn = tColumn.GetByTableName("liHdTicketUserPersonId", "tHdTicket");
            tColumn solverPersonColumn = tColumn.GetByTableName("liHdTicketSolverPersonId", "tHdTicket");

            var fixedItems = new[]
            {
                new SelectListItem { Text = personColumn.LocalizedTitle, Value = personColumn.iColumnId.ToString() },
                new SelectListItem { Text = solverPersonColumn.LocalizedTitle, Value = solverPersonColumn.iColumnId.ToString() }
            };

            // The same locale id sets both the sort culture and the locale passed to the column
            // query.
            int localeId = PersonPrincipal.CurrentPerson.LocaleId();
            var culture = new CultureInfo(localeId);
            var culturalComparer = StringComparer.Create(culture, ignoreCase: false);

            IEnumerable<SelectListItem> columnsFromQuery = relatedTicketRuleService.SuggestColumnsForRelatedTicketRule(ticketTypeId, localeId)
                                                                                   .Where(col => col.Type == "user")
                                                                                   .OrderBy(col => col.LocalizedTitle, culturalComparer)
                                                                                   .Select(col => new SelectListItem { Text = col.LocalizedTitle, Value = col.iColumnId.ToString() });
            var items = fixedItems.Concat(columnsFromQuery);
            
            // For example, a saved RequesterColumnId of 55 that is not among the items is loaded
            // by id and appended at the end.
            if (ViewModel.requesterMode == RelatedTicketRuleViewModel.RequesterModeForView.SourceRequestField &&
                ViewModel.RequesterColumnId.HasValue &&
                !items.Any(col => col.Value == ViewModel.RequesterColumnId.Value.ToString()))
            {
                tColumn column = tColumn.GetById(ViewModel.RequesterColumnId.Value, true);
                return items.Append(new SelectListItem { Text = column.LocalizedTitle, Value = column.iColumnId.ToString() });
            }

            return items;
        }

        /// <summary>
        /// Works recursively through NestedList, and a null list returns null, which ends the
        /// recursion at the leaves. The wrapped ObjectsPath variable is dropped.
        /// </summary>
        private List<NestedDropdownListItem> PrepareForSql(IEnumerable<NestedDropdownListItem> items)
        {
            if (items == null)
            {
                return null;
            }

            if (items.Any(item => item.Value == TemplateExtensions.Wrap("ObjectsPath")))
            {
                items = items.Where(item => item.Value != TemplateExtensions.Wrap("ObjectsPath")).ToList();
            }

            var preparedItems = new List<NestedDropdownListItem>();

            foreach (var item in items)
            {
                // Removes the variable markers and the listed table prefixes, e.g.
                // "[$@Description$]" becomes "@Description". A null Value stays null.
                var preparedValue = item.Value?.Replace("[$", "").Replace("$]", "").Replace("tPersonCust.", "").Replace("tHdSectionCust.", "").Replace("tSlaCust.", "").Replace("tAccountCust.", "");
                var preparedItem = new NestedDropdownListItem(preparedValue, item.Text);
                preparedItem.NestedList = PrepareForSql(item.NestedList);

                preparedItems.Add(preparedItem);
            }

            return preparedItems;
        }

        /// <summary>
        /// True when the current person has the section operator or section manager role, either
        /// one, on the section.
        /// </summary>
        public static bool CanManageTemplateSection(int sectionId)
        {
            return tPerson.HaveSectionAnyRole(tPerson.TicketRoles.SectionOperator | tPerson.TicketRoles.SectionManager, PersonPrincipal.CurrentPersonId, sectionId);
        }

        /// <summary>
        /// Columns offered as radio choices instead of in the field list. The @ entries stand for
        /// the description and the attachments and are looked up like tHdTicket columns when
        /// saving.
        /// </summary>
        public static readonly string[] ParentFormColumns = ["liHdTicketSolverPersonId", "SolverGroupRoleId", "sHdTicket", "@Description", "@Attachments"];

        /// <summary>
        /// A null template id is passed to the repository as 0.
        /// </summary>
        public static IEnumerable<RelatedTicketRuleColumnViewModel> GetColumnsByTemplate(int ticketTypeId, int? ticketTemplateId, int? ruleId = null)
        {
            return new ProcessRepository().GetColumnsForRelatedTicketRule(ticketTypeId, ticketTemplateId ?? 0, ruleId);
        }
    }
}
