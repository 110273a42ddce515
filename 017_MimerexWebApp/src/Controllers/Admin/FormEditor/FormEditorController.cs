/*
 * Serves the administration pages that edit service-desk forms: the new-ticket form for one or
 * several services, per-status transition forms, custom field definitions, text blocks and custom
 * JavaScript. Each action collects its data through the injected form-editor, section, commands
 * and localization services. It then returns a full view, a partial view for a dialog, a redirect,
 * or a JSON reply. Two init actions build the shared editor view, one in Service mode and one in
 * State mode, and the remaining actions return JSON or partial HTML. Form layouts and column
 * values are posted as type-annotated JSON, so deserialization goes through a nested binder that
 * only resolves allowed types.
 */
using Microsoft.AspNetCore.Html;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Admin.FormEditor;
using Mimerex.WebApp.Models.SD;
using Mimerex.WebApp.Models.Sections.FormEditor;
using Mimerex.WebApp.Service.SD.FormEditor.Interfaces;
using Mimerex.WebApp.ViewModels.Admin.FormEditor;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Mappers.SD;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Service.SD.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Controllers.Admin.FormEditor
{
    /// <summary>
    /// The SD module requirement applies at class level. Most actions add their own role list, and
    /// the JavaScript editor actions carry OverrideAuthorization with a wider module combination.
    /// </summary>
    [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
    public class FormEditorController : Infrastructure.Controller
    {
        /// <summary>
        /// Services supplied once through the constructor; being readonly, none is reassigned
        /// afterwards.
        /// </summary>
        private readonly INewTicketSectionFormService _newTicketSectionFormService;
        private readonly ITicketStatusFormEditorService _ticketStatusFormEditorService;
        private readonly IFormEditorService _formEditorService;
        private readonly ILocalizationService _localizationService;
        private readonly ICommandsWrapperService _commandsWrapperService;
        private readonly ISectionService _sectionService;

        /// <summary>
        /// The base controller receives an empty string and the Admin app id.
        /// </summary>
        public FormEditorController(INewTicketSectionFormService newTicketSectionFormService, ITicketStatusFormEditorService ticketStatusFormEditorService, IFormEditorService formEditorService, ILocalizationService localizationService, ICommandsWrapperService commandsWrapperService, ISectionService sectionService)
            : base(string.Empty, Models.AppIds.Admin)
        {
            this._newTicketSectionFormService = newTicketSectionFormService;
            this._ticketStatusFormEditorService = ticketStatusFormEditorService;
            this._formEditorService = formEditorService;
            this._localizationService = localizationService;
            this._commandsWrapperService = commandsWrapperService;
            this._sectionService = sectionService;
        }

        
        /// <summary>
        /// Builds the new-ticket form editor from one of three sources: a process, a
        /// comma-separated list of services, or the default column set when neither is given. It
        /// then adds section-specific settings, navigation and message-template variables.
        /// </summary>
        [AccessAuthorize(Roles = "Administrator,SectionAdmin,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
        public async Task<ActionResult> EditFieldsForNewTicketFormInitAsync(int processId, int sectionId, string sectionsIds, CancellationToken cancellationToken)
        {
            // Loaded before the branches, but it is only read when sectionId is non-zero.
            tHdSection sectionModel = tHdSection.Get(sectionId, true);

            // A processId of -1 is replaced by the section's TicketTypeId. For example, sectionId
            // 7 with processId -1 continues with section 7's ticket type as the process.
            if (sectionId != 0 && processId == -1)
            {
                processId = sectionModel.TicketTypeId;
            }

            SectionFormEditorModel model;

            // With a positive process id the editor covers only this one section, even when
            // sectionsIds is also set. The context carries no ProcessId.
            if (processId > 0)
            {
                FormEditorContext ctx = new FormEditorContext
                {
                    Mode = FormEditorMode.Service,
                    SectionIds = new List<int> { sectionId }
                };

                model = await _formEditorService.GetFormEditorDataAsync(ctx, cancellationToken);
            }
            else if (!string.IsNullOrEmpty(sectionsIds))
            {
                FormEditorContext ctx = new FormEditorContext
                {
                    Mode = FormEditorMode.Service,
                    SectionIds = StringExtensions.ToIntList(sectionsIds, ',')
                };

                model = await _formEditorService.GetFormEditorDataAsync(ctx, cancellationToken);
            }
            else
            {
                // Neither a process nor a list was given, so the model starts from the default
                // columns and has no other editor data.
                model = new SectionFormEditorModel
                {
                    ShowedColumns = (await _newTicketSectionFormService.GetDefaultFormColumnsAsync(cancellationToken))
                        .ToList()
                };
            }

            // Parsed regardless of which branch ran, so the multi-service flag and the later merge
            // into SectionIds also apply when a process id was given.
            var sectionsIdsList = StringExtensions.ToIntList(sectionsIds, ',');
            bool multipleServicesSelected = sectionsIdsList.Count > 1;

            ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/service/detail/new-ticket-items");

            // A single section supplies its own template, custom URL and description-field
            // settings. The third navigation argument is true when the section has no custom
            // new-ticket URL.
            if (sectionId > 0)
            {
                model.DefaultTicketTemplateId = tHdSection.GetDefaultTicketTemplateId(sectionId);
                model.CustomUrl = sectionModel.sHdSectionNewHdTicketUrl;
                ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.NewFormEditorIndex, processId, string.IsNullOrEmpty(sectionModel.sHdSectionNewHdTicketUrl), multipleServicesSelected);
                model.CustomDescriptionFieldName = await _sectionService.GetDescriptionFieldNameAsync(new[] { sectionId }, false, cancellationToken);
                model.UseDescriptionFieldName = sectionModel.UseDescriptionFieldName;
            }
            else
            {
                // For a list of services, the template and the description field name are resolved
                // over all of them. UseDescriptionFieldName is then derived, and it is true only
                // when a non-empty name comes back.
                model.DefaultTicketTemplateId = tHdSection.GetDefaultTicketTemplateId(sectionsIdsList);
                model.CustomDescriptionFieldName = await _sectionService.GetDescriptionFieldNameAsync(sectionsIdsList, false, cancellationToken);
                model.UseDescriptionFieldName = !string.IsNullOrEmpty(model.CustomDescriptionFieldName);

                // Navigation for the multi-service case gets no process id, and param2 is fixed to
                // true.
                ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.NewFormEditorIndex, param2: true, param3: multipleServicesSelected);
            }

            model.TypeId = processId;

            // sectionId and then the parsed list are appended to whatever SectionIds the model
            // already holds. For example, starting empty, sectionId 4 with "9" gives [4, 9].
            if (sectionId > 0)
            {
                model.SectionIds.Add(sectionId);
            }

            model.SectionIds.AddRange(sectionsIdsList);

            // A concrete section id goes to the variable lookup only when exactly one id is
            // present. Otherwise 0 is passed, and the joined list, for example "4,9", carries the
            // selection.
            int selectedSectionId = model.SectionIds.Count == 1 ? model.SectionIds.First() : 0;

            model.Variables = await new MessageTemplateVariableHelper(_newTicketSectionFormService, _formEditorService).GetAsync(selectedSectionId, string.Join(',', model.SectionIds), MessageTemplateVariableHelper.MessageTemplateEventType.TicketName, cancellationToken);

            // EditStateFormInit renders this same view in State mode.
            return View("~/Views/Admin/FormEditor/FieldsForNewTicketForm.cshtml", FormEditorMapper.ToViewModel(model));
        }

        [HttpPost]
        [AccessAuthorize(Roles = "Administrator,SectionAdmin,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
        public Task<ActionResult> EditFieldsForNewTicketFormAsync(SectionFormEditorPostModel model)
        {
            var result = model.Popup
                ? RedirectToAction("Index", "PopupEmpty", new { sectionId = model.SectionId })
                : RedirectToAction("SectionDetail", "Section", new { id = model.SectionId });
            return Task.FromResult<ActionResult>(result);
        }

        [HttpPost]
        [AccessAuthorize(Roles = "Administrator,SectionAdmin,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
        public async Task<ActionResult> SaveStateFormAsync(string fields, CancellationToken cancellationToken)
        {
            // TypeNameHandling.All lets each object in the payload name its concrete type, so
            // FormItems can hold SectionModel alongside other item kinds. The binder rejects any
            // named type outside its allowed set, throwing JsonSerializationException before the
            // update runs.
            SectionFormEditorModel model = JsonConvert.DeserializeObject<SectionFormEditorModel>(fields,
                new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.All,
                    SerializationBinder = new FormEditorSerializationBinder()
                });

            // SectionModel titles longer than 255 characters are cut rather than rejected, so a
            // 300-character title keeps characters 0 to 254. Null titles are skipped by the ?.
            // check, and other item types are not touched.
            var stateModels = model.FormItems.OfType<SectionModel>();
            var invalidStateModels = stateModels.Where(s => s.Title?.Length > 255);

            foreach (var item in invalidStateModels)
            {
                item.Title = item.Title.Substring(0, 255);
            }

            // The reply is always a fixed ok object, so a failure shows up as an exception from
            // this call and not in the JSON.
            await _formEditorService.UpdateFormAsync(model, cancellationToken);

            return Json(new { result = "ok" });
        }

        [AccessAuthorize(Roles = "Administrator,SectionAdmin,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
        public async Task<ActionResult> CanBeColumnEditedAsync(int columnId, string sectionsIds, CancellationToken cancellationToken)
        {
            // sectionsIds is forwarded as the raw comma-separated string, without parsing.
            return Json(new { result = await _formEditorService.CanBeColumnEditedAsync(columnId, sectionsIds, cancellationToken) });
        }

        [HttpPost]
        public Task<ActionResult> SetDefaultTicketTemplate(int defaultTemplateId, IEnumerable<int> sectionIds)
        {
            // sectionIds must hold exactly one id, because Single throws InvalidOperationException
            // when the sequence is empty or has several items. Nothing is stored here; the partial
            // only shows the current template choice.
            var model = new SectionEditModel
            {
                DefaultTicketTemplateId = defaultTemplateId,
                iHdSectionId = sectionIds.Single()
            };

            ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/service/detail/new-ticket-items/select-template");

            var result = PartialView("~/Views/Admin/FormEditor/_SetDefaultTicketTemplate.cshtml", model);
            return Task.FromResult<ActionResult>(result);
        }
        
        /// <summary>
        /// Loads the custom JavaScript for a section or status. A statusId of zero or below becomes
        /// null. A null statusId also stays null, because the comparison with null is false.
        /// </summary>
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "Administrator,SectionAdmin,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDandSDCustomAppsorAdvancedWorkflow)]
        public async Task<ActionResult> JavascriptAsync(int? sectionId, int? statusId, CancellationToken cancellationToken)
        {
            var model = await _formEditorService.GetJavascriptAsync(sectionId, statusId <= 0 ? null : statusId, cancellationToken);

            ViewBag.HelpUrl = Help.GetUrl("modules/mimerex-sd-custom-apps/javascript");

            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.CodeEditor);
            return View("~/Views/Admin/FormEditor/Javascript.cshtml", FormEditorMapper.ToJavascriptViewModel(model));
        }

        [HttpPost]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "Administrator,SectionAdmin,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDandSDCustomAppsorAdvancedWorkflow)]
        public async Task<ActionResult> JavascriptAsync(int id, int? sectionId, int? statusId, string code, CancellationToken cancellationToken)
        {
            // Code is stored only when a positive section or status id is given, and the service
            // returns the id to reply with. Otherwise the incoming id is echoed unchanged, so id
            // 12 with both ids null returns 12 and writes nothing.
            var statusStoreId = id;
            if (sectionId > 0 || statusId > 0)
            {
                statusStoreId = await _formEditorService.SaveJavascriptAsync(id, code, sectionId, statusId, cancellationToken);
            }

            return Json(statusStoreId);
        }

        public async Task<ActionResult> IsTicketNameTemplateAsync(int sectionId, CancellationToken cancellationToken)
        {
            // Replies with a single exist flag for the given section.
            return Json(new { exist = await _newTicketSectionFormService.IsTicketNameTemplateAsync(sectionId, cancellationToken) });
        }

        [AccessAuthorize(Roles = "Administrator,SectionAdmin,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
        public async Task<ActionResult> CreateNewFormFieldAsync(int? id, string name, CancellationToken cancellationToken)
        {
            // Starts from an empty model for a new field. When an id is given, the stored field is
            // loaded instead and the edit help page is used.
            NewFieldEditModel model = new NewFieldEditModel();

            ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/service/detail/new-ticket-items/new-ticket-form-new-item");

            if (id.HasValue)
            {
                model = await _formEditorService.GetNewFieldByIdAsync(id.Value, cancellationToken);
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/service/detail/new-ticket-items/new-ticket-form-edit-item");
            }
            
            // When the model has no type yet, the type this user last saved is preselected. That
            // setting is written by a successful CreateOrUpdateNewFormFieldAsync.
            if (string.IsNullOrEmpty(model.TypeName))
            {
                model.TypeName = CurrentUserSettings.LastCustomItemCreatedType.Value;
            }

            // A caller-supplied name only prefills the title of a new field. For an existing field
            // it is ignored.
            if (!id.HasValue && !string.IsNullOrEmpty(name))
            {
                model.sTitle = name;
            }

            return PartialView("~/Views/Admin/FormEditor/_NewField.cshtml",
                               FormEditorMapper.ToViewModel(model));
        }
        [AccessAuthorize(Roles = "Administrator,SectionAdmin,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
        public Task<ActionResult> CreateNewCustomValueFieldAsync()
        {
            // Returns an empty row template for one custom value.
            return Task.FromResult<ActionResult>(PartialView("~/Views/Admin/FormEditor/_CustomValueField.cshtml", new CustomValueFieldViewModel()));
        }

        [HttpPost]
        [AccessAuthorize(Roles = "Administrator,SectionAdmin,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
        public async Task<ActionResult> CreateOrUpdateNewFormFieldAsync(NewFieldEditModel model, CancellationToken cancellationToken)
        {
            // All these errors except the role and precision errors are attached to sTitle, even
            // when sColumn is the cause. The column name must be non-empty and start with a
            // letter, so "1abc" fails and "abc1" passes.
            if (string.IsNullOrEmpty(model.sColumn))
            {
                ModelState.AddModelError("sTitle", Localization.FillInThisField);
            }

            if (!string.IsNullOrEmpty(model.sColumn) && !char.IsLetter(model.sColumn.FirstOrDefault()))
            {
                ModelState.AddModelError("sTitle", Localization.InvalidFormat);
            }

            // Checked independently of the column checks above, so several errors can accumulate
            // in one response.
            if (model.ExistsTitle(model.sTitle))
            {
                ModelState.AddModelError("sTitle", Localization.TitleExists);
            }

            // The 255-character title limit is checked only when sColumn is set. An empty sColumn
            // already produced an error above.
            if (!string.IsNullOrEmpty(model.sColumn) && model.sTitle.Length > 255)
            {
                ModelState.AddModelError("sTitle", string.Format(Localization.StringMaxLength, string.Empty, 255));
            }

            // User fields need a role. Float fields accept no precision or 0 to 14 decimal places,
            // so 14 passes and 15 or -1 fails.
            if (model.DbTypeName == "user" && model.RoleId == null)
            {
                ModelState.AddModelError("RoleId", Localization.FillInThisField);
            }

            if (model.DbTypeName == "float" && model.Precision != null && (model.Precision < 0 || model.Precision > 14))
            {
                ModelState.AddModelError("Precision", Localization.DecimalPlacesError);
            }

            if (ModelState.IsValid)
            {
                // IsNew is read before CreateOrUpdate, so the reply reports whether the field was
                // new as submitted.
                var isNew = model.IsNew;
                // Column values are used only for Choice fields that are not bit fields.
                model.bUseColumnValue = model.TypeName == FieldTypes.Choice.ToString() && !model.IsBit;
                model.Type = model.DbTypeName;
                // The user's chosen type name is remembered before TypeName is overwritten with
                // the string form of ColumnType. Swapping these two lines would store the
                // converted name instead.
                CurrentUserSettings.LastCustomItemCreatedType.Value = model.TypeName;
                model.TypeName = tColumn.ColumnTypeToString(model.ColumnType);
                model.CreateOrUpdate(true);
                
                if (model.bUseColumnValue)
                {
                    // Choice values are synchronised only when at most 100 are stored and none has
                    // a parent value. With 101 values, or any value that has a ParentValue, the
                    // update is skipped without an error.
                    var columnValues = (await _formEditorService.GetColumnValuesByFieldIdAsync(model.iColumnId, cancellationToken)).ToList();

                    if (columnValues.Count <= 100)
                    {
                        if (columnValues.All(x => x.ParentValue == null))
                        {
                            await _formEditorService.CreateOrUpdateColumnValuesAsync(model, columnValues, cancellationToken);
                        }
                    }
                }

                // The saved field becomes a column model and is rendered through the _Field
                // partial, so the reply carries ready HTML plus the column span. The dictionary is
                // serialized to a string and then passed to Json, so the client receives a
                // JSON-encoded string.
                var csm = ColumnModel.GetColumnFromNewField(model);
                var cvm = FormEditorMapper.ToViewModel(csm);

                return Json(JsonConvert.SerializeObject(new Dictionary<string, string>
                {
                    { "passed", "true" },
                    { "isNew", isNew.ToString().ToLower() },
                    { "html", RenderPartialView("~/Views/Admin/FormEditor/_Field.cshtml", cvm, new Microsoft.AspNetCore.Mvc.ViewFeatures.ViewDataDictionary(ViewData)) },
                    { "colSpan", cvm.ColSpan.ToString() }
                }));
            }
            // Validation failed: the posted values string is parsed back so the redisplayed dialog
            // keeps the user's rows. TypeNameHandling.Objects allows $type names on objects, again
            // limited by the binder.
            model.ColumnValues = JsonConvert.DeserializeObject<List<NewFieldColumnValues>>(model.ColumnValuesString,
                new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.Objects,
                    SerializationBinder = new FormEditorSerializationBinder()
                });

            // A column id of 0 means a new field, which selects the new-item help page rather than
            // the edit page.
            ViewBag.HelpUrl = model.iColumnId == 0 ? Help.GetUrl("ui/administration/service-desk/service/detail/new-ticket-items/new-ticket-form-new-item") : Help.GetUrl("ui/administration/service-desk/service/detail/new-ticket-items/new-ticket-form-edit-item");

            return PartialView("~/Views/Admin/FormEditor/_NewField.cshtml", FormEditorMapper.ToViewModel(model));
        }

        /// <summary>
        /// Prepares the text-block editor dialog and stores nothing. mode defaults to State and
        /// decides which service loads an existing block.
        /// </summary>
        [HttpPost]
        public async Task<ActionResult> CreateOrUpdateTextBlockField(int textBlockId, string htmlText, Guid guid, CancellationToken cancellationToken, FormEditorMode mode = FormEditorMode.State)
        {
            EditFormTextBlock model = new EditFormTextBlock();

            if (textBlockId != 0)
            {
                var textBlockModel = mode == FormEditorMode.State
                                               ? await _ticketStatusFormEditorService.GetTextBlockByIdAsync(textBlockId, cancellationToken)
                                               : await _newTicketSectionFormService.GetTextBlockByIdAsync(textBlockId, cancellationToken);

                model.UniqueUploadId = guid;
                model.id = textBlockModel.Id;
                model.SectionId = textBlockModel.SectionId;
                model.Order = textBlockModel.Order;

                // Inline images referenced by content id are rewritten to Document Get URLs that
                // carry the document id. Replace swaps every occurrence of each cid.
                var cids = AttachmentHelper.GetCIDsFromHtml(htmlText, false);
                model.TextHtml = htmlText;

                foreach (var (docId, cid) in cids)
                {

                    model.TextHtml = model.TextHtml.Replace(cid, UrlHelper.DefaultAction("Get", "Document",
                                                                                         new RouteValueDictionary
                                                                                         {
                                                                                             { "Id", docId }
                                                                                         }));
                }
            }
            else
            {
                model.UniqueUploadId = guid;
                // A new block keeps the submitted HTML as it is, with no cid rewriting, and null
                // becomes an empty string.
                model.TextHtml = htmlText ?? "";
            }

            return PartialView("~/Views/Admin/FormEditor/_EditTextBlockField.cshtml", 
                               FormEditorMapper.ToViewModel(model));
        }

        /// <summary>
        /// Opens the shared editor view in State mode for one process status. The two optional
        /// flags are passed on to control the approver and requester comment fields.
        /// </summary>
        [AccessAuthorize(Roles = "Administrator,SectionAdmin,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
        public async Task<ActionResult> EditStateFormInit(int processId, int stateId, bool? showCommentForApprover = null, bool? showCommentForRequester = null, CancellationToken cancellationToken = default)
        {
            FormEditorContext ctx = new FormEditorContext
            {
                Mode = FormEditorMode.State,
                ProcessId = processId,
                StateId = stateId,
                ShowCommentForApproverInEditor = showCommentForApprover,
                ShowCommentForRequesterInEditor = showCommentForRequester
            };

            SectionFormEditorModel model = await _formEditorService.GetFormEditorDataAsync(ctx, cancellationToken);

            // Popup is read from the request parameter and is true only for the exact text "True".
            model.Popup = HttpContext.GetParam("Popup") == "True";

            ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/process/detail/status-request/form-editor");

            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.StateFormEditorIndex, processId);
            return View("~/Views/Admin/FormEditor/FieldsForNewTicketForm.cshtml",
                        FormEditorMapper.ToViewModel(model));
        }

        [AccessAuthorize(Roles = "Administrator,SectionAdmin,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
        public Task<ActionResult> EditStateFormAsync(bool Popup, int ProcessId, int StateId)
        {
            // Redirects to the popup placeholder or back to the process status page, using the
            // posted ids.
            var result = Popup
                ? RedirectToAction("Index", "PopupEmpty")
                : RedirectToAction("EditState", "Process", new { processId = ProcessId, stateId = StateId });
            return Task.FromResult<ActionResult>(result);
        }
        
        [HttpPost]
        public async Task<ActionResult> AddFieldToProcessAsync(int fieldId, int? processId, List<int> sectionIds, CancellationToken cancellationToken)
        {
            // Attaches an existing field to a process or a set of services; processId may be null.
            await _formEditorService.AddColumnToProcessAsync(fieldId, processId, sectionIds, cancellationToken);
            return Json(new { result = "ok" });
        }

        /// <summary>
        /// A stateId of zero or below yields the partial with an empty view model. Otherwise the
        /// form is loaded for preview in the database locale id.
        /// </summary>
        public async Task<ActionResult> GetTransitionFormPreview(int processId, int stateId, bool? showCommentForApprover = null, bool? showCommentForRequester = null, CancellationToken cancellationToken = default)
        {
            var model = new FormViewViewModel();

            if (stateId > 0)
            {
                var lcid = await _localizationService.GetDbLocaleIdAsync(cancellationToken);
                var formViewModel = await _ticketStatusFormEditorService.LoadFormViewAsync(processId, stateId, lcid, showCommentForApprover, showCommentForRequester, cancellationToken);
                model = FormEditorMapper.ToFormViewViewModel(formViewModel);
            }

            return PartialView("~/Views/Admin/FormEditor/_FormView.cshtml", model);
        }
        
        [OverrideAuthorization]
        public async Task<JsonResult> SuggestFields(SuggestQueryModel model, FormEditorMode mode, int? processId, IEnumerable<int> sectionIds, IEnumerable<int> excludedColumnIds, CancellationToken cancellationToken)
        {
            // Only queries of type "suggestion" are answered. Any other type gets an empty JSON
            // array.
            if (model.Type != "suggestion")
            {
                return Json(new List<object>());
            }

            // Missing inputs fall back to process 0 and an empty section list in the search
            // context.
            FormEditorContext ctx = new FormEditorContext
            {
                Mode = mode,
                ProcessId = processId ?? 0,
                SectionIds = sectionIds?.ToList() ?? new List<int>()
            };

            // The same ViewData is passed to every _Field render below, so each rendered field
            // sees this data entry.
            ViewData.Add("data", new FieldsForNewTicketFormViewModel
            {
                SectionIds = sectionIds.ToList()
            });

            // When no excluded column ids are sent, no columns are excluded.
            var fields = await _formEditorService.FindColumnsAsync(model.Query, ctx, excludedColumnIds ?? Enumerable.Empty<int>(), cancellationToken);

            // Each match carries its id, title, pre-rendered field HTML and column span. The
            // Select is lazy, so the partials render when the JSON result is serialized.
            var result = fields.Select(o => new
            {
                value = o.Id,
                text = o.Title,
                render = RenderPartialView("~/Views/Admin/FormEditor/_Field.cshtml", FormEditorMapper.ToViewModel(o), ViewData),
                colSpan = o.ColSpan
            });

            return Json(result);
        }

        /// <summary>
        /// Resolves $type names from posted JSON with the default binder, then accepts the resolved
        /// type or throws. Writing type names is left entirely to the default binder.
        /// </summary>
        private sealed class FormEditorSerializationBinder : ISerializationBinder
        {
            /// <summary>
            /// One static default binder instance is shared by every binder this controller
            /// creates.
            /// </summary>
            private static readonly DefaultSerializationBinder Inner = new DefaultSerializationBinder();

            public Type BindToType(string assemblyName, string typeName)
            {
                Type type = Inner.BindToType(assemblyName, typeName);
                // A disallowed type throws JsonSerializationException naming the requested type,
                // which aborts the deserialization.
                if (!IsAllowed(type))
                {
                    throw new JsonSerializationException($"Type '{typeName}' is not allowed.");
                }
                return type;
            }

            public void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                Inner.BindToName(serializedType, out assemblyName, out typeName);
            }

            /// <summary>
            /// Arrays are judged by their element type, and generic types by their definition plus
            /// every argument, recursively. For example, List&lt;int&gt; passes because its
            /// definition lives in System.Collections.Generic and int is primitive.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }

                if (type.IsGenericType)
                {
                    Type definition = type.GetGenericTypeDefinition();
                    bool definitionAllowed = definition == typeof(Nullable<>)
                        || definition.Namespace == "System.Collections.Generic"
                        || IsOwnAssembly(definition);
                    return definitionAllowed && type.GetGenericArguments().All(IsAllowed);
                }

                // Non-generic leaves must be primitives, string, decimal, DateTime, Guid, or a
                // type from the application's own assemblies.
                return type.IsPrimitive || type == typeof(string) || type == typeof(decimal)
                    || type == typeof(DateTime) || type == typeof(Guid) || IsOwnAssembly(type);
            }

            private static bool IsOwnAssembly(Type type)
            {
                // Compares the assembly's simple name prefix ordinally. A null name gives null,
                // which is not equal to true, so the result is false.
                return type.Assembly.GetName().Name?.StartsWith("Mimerex", StringComparison.Ordinal) == true;
            }
        }
    }
}
