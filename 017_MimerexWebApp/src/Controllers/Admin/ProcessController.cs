/*
 * Serves the service desk administration pages for processes: creating, editing, duplicating and
 * deleting processes, and managing their ticket columns, workflow states and related-ticket rules.
 * It also answers small JSON lookups that the editor pages call. Most GET actions set
 * ViewBag.Navigation and ViewBag.HelpUrl, then render a view or partial built by a model or
 * injected service. POST actions first collect errors in ModelState. When the input is valid they
 * save and return a JSON id, an empty result or a redirect; otherwise they re-render the same
 * form, often with ViewBag.NoNav set. The controller keeps no state of its own beyond the injected
 * services, and much of the work is done by static methods on the model classes. Duplication is a
 * two-step flow: DuplicateProcessAsync prefills the process form, and posting it goes to the POST
 * EditAsync with DuplicateExisting set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Repository.SD.Interfaces;
using Mimerex.WebApp.Models.Processes;
using Column = Mimerex.WebApp.Models.Processes.Column;
using Mimerex.WebApp.Service.SD.Ticket.Interfaces;
using Mimerex.WebApp.ViewModels.Admin.Process;
using Mimerex.WebApp.Service.SD.FormEditor.Interfaces;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure;
using System.Net;
using Mimerex.API.SD.Exceptions;
using System.Threading.Tasks;
using System.Threading;
using Mimerex.WebApp.Service.SD.Interfaces;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Models;

namespace Mimerex.WebApp.Controllers.Admin
{
    /// <summary>
    /// Every action requires one of the three listed roles and the SD module combination. The
    /// related-ticket-rule actions below add a second attribute requiring the SD and advanced
    /// workflow combination.
    /// </summary>
    [AccessAuthorize(Roles = "Administrator,SectionAdmin,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
    public class ProcessController : Infrastructure.Controller
    {

        #region Variables

        /// <summary>
        /// Upper bound on the length of a process name (TicketType), checked only in the POST
        /// EditAsync.
        /// </summary>
        const int ProcessNameLengthLimit = 255;

        private readonly IProcessService processService;
        private readonly ITicketRepository ticketRepository;
        private readonly INewTicketSectionFormService sectionFormService;
        private readonly ITicketRelationService ticketRelationService;
        private readonly IFormEditorService formEditorService;
        private readonly IRelatedTicketRuleService relatedTicketRuleService;
        private readonly ICommandsWrapperService commandsWrapperService;

        #endregion

        #region Constructors

        /// <summary>
        /// The base constructor receives the page key "processes" and the Admin application id. The
        /// services are kept in readonly fields and are only read afterwards.
        /// </summary>
        public ProcessController(IProcessService processService, ITicketRepository ticketRepository,
            INewTicketSectionFormService sectionFormService, IFormEditorService formEditorService,
            IRelatedTicketRuleService relatedTicketRuleService, 
            ITicketRelationService ticketRelationService, 
            ICommandsWrapperService commandsWrapperService)
            : base("processes", AppIds.Admin)
        {
            this.commandsWrapperService = commandsWrapperService;

            this.processService = processService;
            this.ticketRepository = ticketRepository;
            this.sectionFormService = sectionFormService;
            this.formEditorService = formEditorService;
            this.relatedTicketRuleService = relatedTicketRuleService;
            this.ticketRelationService = ticketRelationService;
        }

        #endregion

        #region Actions

        #region Index

        /// <summary>
        /// Non-positive ids render nothing, so the model is never asked to load id 0 or a negative
        /// id.
        /// </summary>
        public ActionResult Index(int id)
        {
            if (id > 0)
            {
                ViewBag.Navigation = commandsWrapperService.SetCommands(Models.Commands.CommandsForPage.ProcessesIndex, id, false);
                ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/service-desk/process/detail");

                return View(Models.Processes.ProcessModel.GetProcess(id));
            }

            return new EmptyResult();
        }

        #endregion

        #region Detail

        /// <summary>
        /// Same id guard as Index, but returns only the detail partial, with no navigation or help
        /// URL.
        /// </summary>
        public ActionResult Detail(int id)
        {
            if (id > 0)
            {
                return PartialView("_Detail", Models.Processes.ProcessModel.GetProcess(id));
            }

            return new EmptyResult();
        }

        #endregion    

        #region Delete

        /// <summary>
        /// useDefaultProcess is passed straight to DeleteProcess, and its default is false when the
        /// form omits it.
        /// </summary>
        [HttpPost]
        public ActionResult Delete(int id, bool useDefaultProcess = false)
        {
            Models.Processes.ProcessModel.DeleteProcess(id, useDefaultProcess);

            return new EmptyResult();
        }

        #endregion

        #region New

        /// <summary>
        /// Starts from an empty EditProcessModel, so id stays at its default 0, which the POST
        /// EditAsync treats as a new process when choosing the help page.
        /// </summary>
        public ActionResult New()
        {
            EditProcessModel model = new EditProcessModel();

            ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/service-desk/process/create-process");

            return PartialView("_EditProcess", model);
        }

        #endregion

        #region Edit

        /// <summary>
        /// Loads the existing process through the service and renders the same partial that New and
        /// DuplicateProcessAsync use.
        /// </summary>
        public async Task<ActionResult> EditAsync(int id, CancellationToken cancellationToken)
        {
            EditProcessModel model = await processService.GetAsync(id, cancellationToken);

            ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/service-desk/process/detail/edit");

            return PartialView("_EditProcess", model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<ActionResult> EditAsync(EditProcessModel model, CancellationToken cancellationToken)
        {
            // Names longer than 255 characters get an error. A null name skips this check through
            // the null-conditional and is caught by the empty check below.
            if (model.TicketType?.Length > ProcessNameLengthLimit)
            {
                // Formats the localized max-length message with an empty field name and the limit,
                // e.g. 255.
                ModelState.AddModelError("TicketType", string.Format(Resources.Localization.StringMaxLength, string.Empty, ProcessNameLengthLimit));
            }

            if (String.IsNullOrEmpty(model.TicketType))
            {
                ModelState.AddModelError("TicketType", Resources.Localization.FillInThisField);
            }

            if (model.TicketType?.Length > ProcessNameLengthLimit)
            {
                ModelState.AddModelError("TicketType", Resources.Localization.WarningProcessNameCanNotBeLongerThan);
            }

            // Duplication needs a source process, so a duplicate request without
            // DuplicateFromProcessId is rejected here before any save.
            if (model.DuplicateExisting)
            {
                if(!model.DuplicateFromProcessId.HasValue)
                {
                    ModelState.AddModelError("DuplicateFromProcessId", Resources.Localization.FillInThisField);
                }
            }

            // Without configuration management activated, any posted health impact is overwritten
            // with None before saving.
            if (!ActivationHelper.IsConfigurationManagementActivated)
            {
                model.ObjectHealthImpact = ObjectHealthImpact.None;
            }

            // On success the duplicate path stores the new id from DuplicateProcessAsync in
            // model.id. The normal path saves through CreateOrUpdate. Either way the client
            // receives model.id as JSON.
            if (ModelState.IsValid)
            {
                if (model.DuplicateExisting)
                {
                    if (model.DuplicateFromProcessId.HasValue)
                    {
                        model.id = await processService.DuplicateProcessAsync(model, cancellationToken);
                    }
                }
                else
                {
                    EditProcessModel.CreateOrUpdate(model);
                }

                return Json(model.id);
            }
            else
            {
                // An id of 0 means the form was for a new process, so the create help page is
                // shown again instead of the edit page.
                if(model.id == 0)
                {
                    ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/service-desk/process/create-process");
                }
                else
                {
                    ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/service-desk/process/detail/edit");
                }

                ViewBag.NoNav = true;
                return PartialView("_EditProcess", model);
            }
        }

        #endregion

        #region GetProcessType

        /// <summary>
        /// Wraps the service's type string in an object, so the client reads it as the "type"
        /// property.
        /// </summary>
        public async Task<JsonResult> GetProcessTypeAsync(int id, CancellationToken cancellationToken)
        {
            string type = await processService.GetProcessTypeAsync(id, cancellationToken);

            return Json(new { type = type });
        }

        #endregion

        #region Ticket columns

        #region TicketColumns

        public ActionResult TicketColumns(int id)
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(Models.Commands.CommandsForPage.TicketColumnsIndex);
            ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/service-desk/process/detail/request-items/request-item");

            // The view model is built from the process id alone.
            return View(new Models.Processes.TicketColumnsModel(id));
        }

        #endregion

        #region NewTicketColumn

        /// <summary>
        /// Prefills the new-column form with the owning process id and its name for display.
        /// </summary>
        public ActionResult NewTicketColumn(int processId)
        {
            EditTicketColumnModel model = new EditTicketColumnModel();

            model.ProcessId = processId;
            model.ProcessName = ProcessModel.GetProcessName(processId);

            ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/service-desk/process/detail/request-items/request-item");

            return PartialView("_EditTicketColumn", model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult NewTicketColumn(EditTicketColumnModel model)
        {
            // A TicketColumnId of 0 means no column was chosen, so the form is returned with an
            // error and nothing is created.
            if(model.TicketColumnId == 0)
            {
                ModelState.AddModelError("TicketColumnId", Resources.Localization.FillInThisField);

                ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/service-desk/process/detail/request-items/request-item");
                return PartialView("_EditTicketColumn", model);
            }

            EditTicketColumnModel.Create(model);

            return Json(model.TicketColumnId);
        }

        #endregion
        
        #region DeleteTicketcolumns

        /// <summary>
        /// The ids string is handed unparsed to DeleteColumns together with the process id.
        /// </summary>
        [HttpPost]
        public ActionResult DeleteTicketColumns(int processId, string ids)
        {
            EditTicketColumnModel.DeleteColumns(processId, ids);

            return new EmptyResult();
        }

        #endregion

        #endregion

        #region Workflow

        public ActionResult Workflow(int id, bool? showList = null)
        {
            // When showList is given, the list-or-diagram choice is stored in the current user's
            // settings. When it is null, the stored preference is left unchanged.
            if (showList.HasValue)
            {
                CurrentUserSettings.AdminProcessesListOrDiagram.Value = showList.Value;
            }

            ViewBag.Navigation = commandsWrapperService.SetCommands(Models.Commands.CommandsForPage.WorkflowIndex, id);
            ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/service-desk/process/detail/workflow");

            WorkflowModel model = new WorkflowModel(id);

            return View(model);
        }

        #endregion

        #region StateListAjax

        /// <summary>
        /// ok is true only when CanDeleteState returns no message and approval is not active for
        /// the state. For example, an empty message with approval false gives ok true, while any
        /// message, or active approval, gives ok false, and the message is still sent to the
        /// client.
        /// </summary>
        public JsonResult CanDeleteState(int id)
        {
            string message = WorkflowModel.CanDeleteState(id);
            bool approval = WorkflowModel.IsApprovalActive(id);

            return Json(new { ok = string.IsNullOrEmpty(message) && !approval, message = message });
        }

        [HttpPost]
        public ActionResult DeleteState(int id)
        {
            WorkflowModel.DeleteState(id);

            return new EmptyResult();
        }

        /// <summary>
        /// Each of the three posted state groups is sorted on its own, in the order normal,
        /// after-resolved, unusual, each with its own start value (2, 1001 and 4000).
        /// </summary>
        [HttpPost]
        public ActionResult MoveStates(WorkflowStatesListModel stateItems)
        {
            WorkflowModel.Sort(stateItems.NormalStates, 2);
            WorkflowModel.Sort(stateItems.AfterResolvedStates, 1001);
            WorkflowModel.Sort(stateItems.UnusualStates, 4000);

            return new EmptyResult();
        }

        /// <summary>
        /// order defaults to 0 and is passed to the model factory together with the repository.
        /// </summary>
        public async Task<ActionResult> EditStateAsync(int processId, int stateId, CancellationToken cancellationToken, int order = 0)
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(Models.Commands.CommandsForPage.OnlySubmitOk);

            EditStateModel model = await EditStateModel.GetEditStateModelAsync(processId, stateId, ticketRepository, cancellationToken, order);

            // States whose behavior id is 4, 6, 7 or 9 cannot be edited here and get HTTP 403
            // instead of the form.
            if(new int[] { 4, 6, 7, 9 }.Contains(model.TicketStateBehaviorId))
            {
                return StatusCode(403);
            }

            if (stateId == 0)
            {
                ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/service-desk/process/detail/status-request");
            }
            else
            {
                ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/service-desk/process/detail/status-request");
            }

            return View("~/Views/Process/EditState.cshtml", model);
        }

        /// <summary>
        /// Validation runs in two stages, model rules first and then the custom column values read
        /// from the request, and both write into ModelState.
        /// </summary>
        [HttpPost]
        public ActionResult EditState(EditStateModel model)
        {
            model.Validate(ModelState);

            // Keeps the current CustomCols object so the FormatException handler below can put it
            // back on the model.
            Models.Database.CustomColumns saveCols = model.CustomCols;

            model.CustomCols.ValidateValues(ControllerContext.HttpContext, "CustomCols");

            if (ModelState.IsValid)
            {
                try
                {
                    // Values are fetched only after validation passes. FetchValues can throw
                    // FormatException, which is handled below.
                    model.CustomCols.FetchValues(ControllerContext.HttpContext, "CustomCols", ModelState);

                    model.CreateOrUpdate();

                    // When the state editor was opened from a popup that should close, redirect to
                    // the empty popup page, passing the state id as pageGuid and naming the status
                    // table and suggest column. Otherwise return to the workflow of the state's
                    // process.
                    if(model.ClosePopupAfterFinished)
                    {
                        return RedirectToAction("Index", "PopupEmpty", new { pageGuid = model.StateId, tableName = "status", columnName = "statussuggest" });
                    }

                    return RedirectToAction("Workflow", "Process", new { id = model.TicketTypeId, popup = model.Popup });
                }
                catch (FormatException fe)
                {
                    // A FormatException carrying the CustomColumns model-error message restores
                    // the saved columns without adding a general error. Any other format message
                    // becomes a model-level error.
                    if (fe.Message.Equals(Models.Database.CustomColumns.ModelErrorException))
                        model.CustomCols = saveCols;
                    else
                        ModelState.AddModelError(string.Empty, fe.Message);
                }
                catch (ValidationException ve)
                {
                    // A ValidationException reports its message against the field it names.
                    ModelState.AddModelError(ve.Field, ve.Message);
                }
            }

            // Every failure path falls through to here and re-renders the state editor with
            // navigation restored and NoNav set.
            ViewBag.Navigation = commandsWrapperService.SetCommands(Models.Commands.CommandsForPage.OnlySubmitOk);

            if (model.StateId == 0)
            {
                ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/service-desk/process/detail/status-request");
            }
            else
            {
                ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/service-desk/process/detail/status-request");
            }

            ViewBag.NoNav = true;
            return View("~/Views/Process/EditState.cshtml", model);
        }

        public ActionResult EditMandatoryColumns(string columns)
        {
            // The column list arrives as a JSON string in the query and is deserialized into
            // Column objects for the partial.
            List<Column> stateItems = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Column>>(columns);

           ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/service-desk/process/detail/status-request/required-items");
            
            return PartialView("_EditMandatoryColumns", stateItems);
        }

        /// <summary>
        /// The view model is built from the raw state id string plus the process and state ids.
        /// </summary>
        public ActionResult EditAllowedStates(string statesIds, int processId, int stateId)
        {
            ViewModels.Admin.Process.AllowedStatesViewModel model = new ViewModels.Admin.Process.AllowedStatesViewModel(statesIds, processId, stateId);

            return PartialView("_EditAllowedStates", model);
        }

        public async Task<ActionResult> EditMessageTemplate(string messageTemplate, int stateId, bool isDefault, bool isApproval, CancellationToken cancellationToken)
        {
            // Builds the template form from the request values, then fills its Variables from the
            // helper using the form's Flags, with null as the second argument.
            MessageTemplateForm model = new MessageTemplateForm(messageTemplate, stateId, isDefault, isApproval);
            model.Variables = await new MessageTemplateVariableHelper(sectionFormService, formEditorService).GetAsync(stateId, null, model.Flags, cancellationToken);

            // isApproval selects which help page applies: the approval message template or the
            // requester notification template.
            ViewBag.HelpUrl = isApproval ? Infrastructure.Help.GetUrl("ui/administration/service-desk/process/detail/status-request/behavior/approval-message-template") : Infrastructure.Help.GetUrl("ui/administration/service-desk/process/detail/status-request/behavior/requester-notification-template");

            return PartialView("_EditMessageTemplate", model);
        }

        public JsonResult GetUsedAssignedState(int processId, int stateId)
        {
            // The model's message string is sent as the "message" property.
            string result = EditStateModel.GetUsedAssignedState(processId, stateId);
            return Json(new { message = result });
        }

        /// <summary>
        /// The check result is serialized as is, without a wrapping object.
        /// </summary>
        public JsonResult IsThereStateBetweenResolvedAndClosed(int typeId)
        {
            return Json(WorkflowModel.IsThereStateBetweenResolvedAndClosed(typeId));
        }

        //check if is invalid to add state into 'new' state
        public JsonResult ValidateStateCanFollowNew(int processId, int stateId)
        {
            string result = EditStateModel.ValidateStateCanFollowNew(processId, stateId);
            return Json(new { message = result });
        }
        #endregion

        #region RelatedTicketRules

        [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDandAdvancedWorkflow)]
        public ActionResult RelatedTicketRules(int stateId)
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(Models.Commands.CommandsForPage.RelatedTicketRulesIndex);

            RelatedTicketRulesViewModel viewModel = new RelatedTicketRulesViewModel(stateId);

            ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/service-desk/process/detail/status-request/automatic-request-creation");
            return View("~/Views/Process/RelatedTicketRules.cshtml", viewModel);
        }

        [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDandAdvancedWorkflow)]
        public async Task<ActionResult> EditRelatedTicketRule(int stateId, int? ruleId, CancellationToken cancellationToken)
        {
            // CreateAsync loads an existing rule when ruleId is given and prepares a new one when
            // it is null.
            RelatedTicketRuleModel model = await new RelatedTicketRuleModel(relatedTicketRuleService, sectionFormService, formEditorService).CreateAsync(stateId, ruleId, cancellationToken);

            // A new rule starts with the composite relation id built from the process-state source
            // and the create-new-request relation type.
            if(ruleId == null)
            {
                model.ViewModel.RelationCompositeId = Service.SD.Ticket.TicketRelationService.GetCompositeId(TicketRelationSourceType.FromProcessStates, (int)ProcessStateRelationType.CreateNewRequest);
            }

            // The relation details are looked up only for a positive composite id and mapped into
            // a view model for display.
            if (model.ViewModel.RelationCompositeId > 0)
            {
                model.ViewModel.Relation = Mappers.SD.Ticket.TicketRelationMapper.ToTicketRelationViewModel(ticketRelationService.GetByCompositeId(model.ViewModel.RelationCompositeId));
            }

            if (ruleId != null)
            {
                ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/service-desk/process/detail/status-request/automatic-request-creation/edit");
            }
            else
            {
                ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/service-desk/process/detail/status-request/automatic-request-creation/add");
            }

            ViewBag.Navigation = commandsWrapperService.SetCommands(Models.Commands.CommandsForPage.SubmitOkAndCancel);

            // With no description template yet, a default one is built as a table of ticket
            // fields. With exactly one section id, the field tree comes from that section's shown
            // columns and form sections in the default database culture. Otherwise it is taken
            // from the Fields list nested under the Request entry of the ticket name variables.
            if(string.IsNullOrEmpty(model.ViewModel.TicketDescriptionTemplate))
            {
                var list = new List<NestedDropdownListItem>();

                if (model.ViewModel.TicketTypeSectionIds.Count() == 1)
                {
                    int serviceId = model.ViewModel.TicketTypeSectionIds.First();
                    var serviceFormItems = await sectionFormService.GetShownColumnsAsync(serviceId, cancellationToken);
                    var serviceFormSections = await sectionFormService.GetFormSectionsAsync(serviceId, Models.Database.tLocale.GetDefaultDbCultureInfo().LCID, cancellationToken);

                    list = RelatedTicketRuleHelper.BuildSectionFormItemsTree(serviceFormItems, serviceFormSections);
                }
                else
                {
                    list = model.ViewModel.TicketNameVariables.FirstOrDefault(x => x.Text == Resources.Localization.Request).NestedList.FirstOrDefault(x => x.Text == Resources.Localization.Fields).NestedList;
                }

                var table = RelatedTicketRuleHelper.BuildTicketFieldsTable(list);

                model.ViewModel.TicketDescriptionTemplate = table;
            }
            else
            {
                // An existing template gets its in-text images inserted into the HTML, with -1 as
                // the second argument.
                model.ViewModel.TicketDescriptionTemplate = AttachmentHelper.InsertIntextImageToHtml(model.ViewModel.TicketDescriptionTemplate, -1);
            }

            // Parent form columns are removed from the copy list so they are never offered for
            // copying.
            model.ViewModel.CopyColumns = model.ViewModel.CopyColumns.Where(c => !RelatedTicketRuleModel.ParentFormColumns.Contains(c.ColumnName));

            return View("~/Views/Process/EditRelatedTicketRule.cshtml", model.ViewModel);
        }
        
        [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDandAdvancedWorkflow)]
        [HttpPost]
        public async Task<ActionResult> EditRelatedTicketRule(RelatedTicketRuleViewModel viewModel, CancellationToken cancellationToken)
        {
            // The posted view model is wrapped with the services the model needs, and its
            // validation writes into ModelState.
            RelatedTicketRuleModel model = new RelatedTicketRuleModel(viewModel, relatedTicketRuleService, sectionFormService);
            model.Validate(ModelState);

            if(!ModelState.IsValid)
            {
                // On failure the helper lists and relation details are reloaded for the view. The
                // two posted UI-state values are then copied back onto the model's view model so
                // the form reopens as it was.
                await model.LoadHelpersAsync(cancellationToken);

                if (model.ViewModel.RelationCompositeId > 0)
                {
                    model.ViewModel.Relation = Mappers.SD.Ticket.TicketRelationMapper.ToTicketRelationViewModel(ticketRelationService.GetByCompositeId(model.ViewModel.RelationCompositeId));
                }

                model.ViewModel.initialMessageDescription = viewModel.initialMessageDescription;
                model.ViewModel.ticketFieldsMode = viewModel.ticketFieldsMode;

                ViewBag.Navigation = commandsWrapperService.SetCommands(Models.Commands.CommandsForPage.SubmitOkAndCancel);
                if (viewModel.Id != null)
                {
                    ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/service-desk/process/detail/status-request/automatic-request-creation/edit");
                }
                else
                {
                    ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/service-desk/process/detail/status-request/automatic-request-creation/add");
                }

                return View("~/Views/Process/EditRelatedTicketRule.cshtml", model.ViewModel);
            }

            // Valid rules are saved, and the admin returns to the rule list of the original state.
            model.CreateOrUpdate();

            return RedirectToAction("RelatedTicketRules", "Process", new { stateId = viewModel.OriginalTicketStateId, popup = viewModel.Popup });
        }

        public ActionResult EditRuleCopyColumns(string columns, int ticketStateId, int? ticketTemplateId)
        {
            // The posted JSON gives the current copy choices. Fresh columns come from the state's
            // process and the chosen template, and a state with no process id is passed as 0.
            IEnumerable<RelatedTicketRuleColumnViewModel> copyColumns = Newtonsoft.Json.JsonConvert.DeserializeObject<IEnumerable<RelatedTicketRuleColumnViewModel>>(columns);

            Models.Database.TicketState state = Models.Database.TicketState.Get(ticketStateId);
            IEnumerable<RelatedTicketRuleColumnViewModel> columnViewModels = RelatedTicketRuleModel.GetColumnsByTemplate(state.TicketTypeId ?? 0, ticketTemplateId);
            
            foreach (RelatedTicketRuleColumnViewModel column in columnViewModels)
            {
                // A column is marked for copying only if the posted list holds the same ColumnId
                // with ToCopy true. For example, posted {5, true} and {6, false} mark column 5 and
                // leave column 6 unmarked.
                column.ToCopy = copyColumns.Any(c => (c.ColumnId == column.ColumnId) && c.ToCopy);
            }

            columnViewModels = columnViewModels.Where(c => !RelatedTicketRuleModel.ParentFormColumns.Contains(c.ColumnName));

            ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/service-desk/process/detail/status-request/automatic-request-creation/edit/items-copying");

            return PartialView("_EditRuleCopyColumns", columnViewModels);
        }

        /// <summary>
        /// The tuple's two parts are sent as compositeId and description.
        /// </summary>
        public JsonResult GetDisplayRelatedRules(int stateId)
        {
            (int CompositeId, string Description) rule = EditStateModel.GetRelatedTicketRules(stateId);
            return Json(new { compositeId = rule.CompositeId, description = rule.Description });
        }

        public JsonResult GetSectionIdAndUserRights(int ticketTemplateId)
        {
            bool canManageTemplateSection = false;

            // A missing template, or one without a section, leaves templateSectionId null and
            // canManageTemplateSection false.
            int? templateSectionId = new Repository.SD.TicketTemplateRepository().GetById(ticketTemplateId)?.HdSectionId;

            if (templateSectionId != null)
            {
                canManageTemplateSection = RelatedTicketRuleModel.CanManageTemplateSection((int)templateSectionId);
            }

            return Json(new { templateSectionId, canManageTemplateSection });
        }

        [HttpPost]
        public ActionResult DeleteRelatedTicketRules(string ids)
        {
            // Takes a comma-separated list such as "3,7" and gives 3 and 7. Select is lazy, so
            // int.Parse runs, and throws FormatException on a non-numeric part, only when
            // DeleteRules enumerates the ids.
            IEnumerable<int> intIds = ids.Split(',').Select(v => int.Parse(v));

            relatedTicketRuleService.DeleteRules(intIds);

            return Json(1);
        }

        [OverrideAuthorization]
        public Task<JsonResult> SuggestStates(SuggestQueryModel model, int processId, bool? expired)
        {
            // Uses a locally created Service.SD.ProcessService for the lookups instead of the
            // injected processService field.
            Service.SD.ProcessService processService = new Service.SD.ProcessService();

            // "suggestion" searches states of the process by the query text. "value" resolves
            // already-chosen ids back to display text.
            if (model.Type == "suggestion")
            {
                IEnumerable<API.Common.Model.Database.TicketState> states = processService.FindStates(model.Query, processId);

                // Expired states are added only when expired is explicitly true.
                if (expired.HasValue && expired.Value)
                {
                    states = states.Concat(processService.FindExpiredState());
                }

                IEnumerable<object> anonymousData = states.Select(o => new { Id = o.id, Text = o._TicketState });

                return Task.FromResult(Json(anonymousData));
            }
            else if (model.Type == "value")
            {
                List<object> anonymousData = new List<object>();

                if (!string.IsNullOrEmpty(model.Query))
                {
                    // The query is split on the first character of Delimiter. For "5,x,0" with ","
                    // only id 5 is looked up: "x" fails to parse and 0 is skipped by the positive
                    // check.
                    var items = model.Query.Split(model.Delimiter[0]);

                    foreach (var item in items)
                    {
                        int id = 0;

                        if (int.TryParse(item, out id))
                        {
                            if (id > 0)
                            {
                                API.Common.Model.Database.TicketState state = API.SD.TicketState.GetById(id);
                                anonymousData.Add(new { Id = state.id, Text = state._TicketState });
                            }
                        }
                    }
                }

                return Task.FromResult(Json(anonymousData));
            }

            // Any other Type value ends in an HTTP 500 with an empty message.
            throw new CustomHttpException(HttpStatusCode.InternalServerError, "");
        }

        public async Task<JsonResult> CheckRecursiveRuleRiskAsync(int ticketStateId, int ticketTemplateId)
        {
            // Returns the flag as the single property isRecursiveRuleRisk.
            bool isRecursiveRuleRisk = await processService.CheckRecursiveRuleRiskAsync(ticketStateId, ticketTemplateId);

            return Json(new { isRecursiveRuleRisk });
        }

        #endregion

        #region DuplicateProcess

        public async Task<ActionResult> DuplicateProcessAsync(int processId, CancellationToken cancellationToken = default)
        {
            // The form is prefilled from the source process and locked for duplication. The
            // original name is kept for the title, and the new name gets the localized copy
            // suffix, e.g. "Incident" becomes "Incident - " followed by that word. It then posts
            // to EditAsync like a new process.
            EditProcessModel model = await processService.GetAsync(processId, cancellationToken);

            model.DuplicateExisting = true;
            model.DuplicateFromProcessId = processId;
            model.LockDuplicationProperties = true;
            model.OriginalTicketTypeForTitle = model.TicketType;
            model.TicketType = $"{model.TicketType} - {Resources.Localization.Copy}";

            ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/service-desk/process/create-process");

            return PartialView("_EditProcess", model);
        }

        public async Task<JsonResult> GetProcessInfoForDuplicateAsync(int processId, CancellationToken cancellationToken)
        {
            // Ids below 1, and processes the service does not return, both produce a JSON null.
            if(processId < 1)
            {
                return Json(null);
            }

            EditProcessModel model = await processService.GetAsync(processId, cancellationToken);

            if(model == null)
            {
                return Json(null);
            }

            // The health impact enum is sent as its integer value.
            return Json(new { ticketName = model.TicketType, description = model.Description, objectHealthImpact = (int)model.ObjectHealthImpact });
        }

        #endregion

        #endregion
    }
}
