/*
 * Serves the asset-management object detail page and the property editors for objects and
 * templates. Index renders the detail shell, and GetDetailHeader, GetDetailCommands,
 * GetDetailContent and GetTabCountsAsync then fill in its parts for one node id and tab. Most
 * actions check the current person's read right on the node before they call a service. Paste and
 * EmptyRecycleBinAsync run object commands and report the outcome as JSON. The property-value
 * actions use the shared propertyModel and add a comment-for-recipient field only when the kind
 * code matches and the objects service reports that field in use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Models.AM.Property;
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Detail;
using Mimerex.Global;
using ObjectRight = Mimerex.API.AM.ObjectRight;
using Mimerex.WebApp.Models.Admin;
using PropertyRight = Mimerex.API.AM.Model.PropertyRight;
using Mimerex.API.AM;
using Mimerex.API.AM.Exceptions;
using Mimerex.WebApp.Resources;
using Commands = Mimerex.WebApp.Models.Commands;
using System.Web;
using Mimerex.API.Utils;
using System.IO;
using Mimerex.WebApp.ViewModels.Admin;
using Mimerex.WebApp.Models.Objects;
using Mimerex.WebApp.Service.AM.Object.Detail.Interfaces;
using static Mimerex.WebApp.Models.AM.Property.PropertyModel;
using Mimerex.API.AM.Service;
using Microsoft.AspNetCore.Authorization;
using static Mimerex.API.AM.Model.ObjectClass;

namespace Mimerex.WebApp.Controllers.AM
{
    public partial class ObjectController : Infrastructure.Controller
    {
        /// <summary>
        /// Kind code compared with a property's KindCode. The comment-for-recipient field is shown
        /// only on a match, and only if objectsService also reports it in use for the nodes
        /// involved.
        /// </summary>
        private const int CommentForRecipientKindCode = 145;
        /// <summary>
        /// Bit tested in a kind's intFlags. When it is set, the property counts as local, so
        /// Inherit is false. For example, flags 33 give 33 &amp; 32 = 32, so the kind is local.
        /// </summary>
        private const int LocalPropertyFlag = 32;

        private readonly IObjectService objectService;
        private readonly IObjectsService objectsService;
        private readonly IObjectAttachmentService objectAttachmentService;
        private readonly IPropertyService propertyService;
        private readonly IPropertyDefinitionService propertyDefinitionService;
        private readonly IObjectTypeRepository objectTypeRepository;
        private readonly IIconService iconService;
        private readonly INoticeService noticeService;
        private readonly ISoftwareLicenseService softwareLicenseService;
        private readonly Mimerex.API.AM.Service.Interfaces.IObjectPropertyService objectPropertyService;
        private readonly IObjectRulesService objectRuleService;
        private readonly IObjectRelationService objectRelationService;
        private readonly Mimerex.API.AM.Service.Interfaces.IObjectService apiObjectService;

        /// <summary>
        /// Created once per controller instance in the constructor and shared by the property
        /// editing actions below.
        /// </summary>
        private PropertyModel propertyModel { get; set; }

        public ObjectController(IObjectService objectService, IObjectsService objectsService, IObjectAttachmentService objectAttachmentService, 
            IPropertyService propertyService, IPropertyDefinitionService propertyDefinitionService, IObjectTypeRepository objectTypeRepository,
            IIconService iconService, INoticeService noticeService,
            ISoftwareLicenseService softwareLicenseService, Mimerex.API.AM.Service.Interfaces.IObjectPropertyService objectPropertyService,
            IObjectRulesService objectRuleService, IObjectRelationService objectRelationService, Mimerex.API.AM.Service.Interfaces.IObjectService apiObjectService) : base("objects", AppIds.AM)
        {
            // The property model gets the same object-property and objects services that are
            // stored in the fields below.
            propertyModel = new PropertyModel(objectPropertyService, objectsService);

            this.objectService = objectService;
            this.objectsService = objectsService;
            this.objectAttachmentService = objectAttachmentService;
            this.propertyService = propertyService;
            this.propertyDefinitionService = propertyDefinitionService;
            this.objectTypeRepository = objectTypeRepository;
            this.iconService = iconService;
            this.noticeService = noticeService;
            this.softwareLicenseService = softwareLicenseService;
            this.objectPropertyService = objectPropertyService;
            this.objectRuleService = objectRuleService;
            this.objectRelationService = objectRelationService;
            this.apiObjectService = apiObjectService;
        }

        [OverrideAuthorization]
        [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public ActionResult Index(int? id, string tab = "property", DetailTabMode tabMode = DetailTabMode.None)
        {
            // A person without read rights on the node is sent to the MyAsset detail for the same
            // id instead of this page. Requests with no id skip the check.
            if (id.HasValue)
            {
                if (!PersonPrincipal.CurrentPerson.HaveNodeRights(id.Value, tPerson.NodeRights.Read))
                    return RedirectToAction("Detail", "MyAsset", new { id });
            }
            // detailNode stays null when no id is given. The title is then empty and the page is
            // treated as a non-template.
            Node detailNode = id.HasValue ? objectService.GetByIdOrNotExists(id.Value) : null;
            var model = new ObjectDetailModel(id, tab, detailNode != null ? detailNode.LocalizedClassName + ": " + detailNode.txtName : string.Empty, detailNode?.IsTemplate ?? false, tabMode);
            // Templates and ordinary objects link to different help pages.
            if (model.IsTemplate)
                ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/asset-management/object-templates/detail");
            else
                ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/objects/object");

            // AJAX callers get only the detail partial. Full requests get the whole page layout.
            if (IsAjaxRequest)
                return PartialView("~/Views/Shared/Detail/_Detail.cshtml", model);
            else
                return View("~/Views/Shared/Detail/Index.cshtml", model);
        }

        /// <summary>
        /// Ziskanie prikazovych buttonov.
        /// </summary>
        [HttpGet]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "AnyAMRole,TemplateAccessUser", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public ActionResult GetDetailCommands(int id, bool isNewPage, string tab = "property", bool isTable = false, string type = "", DetailTabMode tabMode = DetailTabMode.None)
        {
            // Unreadable nodes return a bare 403 rather than an empty command bar.
            if (!PersonPrincipal.Current.LocalIdentity.HaveNodeReadRight(id))
            {
                return new StatusCodeResult((int)HttpStatusCode.Forbidden);
            }

            Commands.CommandsWrapper model;
            Node node = objectService.GetByIdOrNotExists(id);

            int? classid = node.lintClassId;

            // The requested tab is replaced by the header model's ActiveTab. The switch then picks
            // commands for the tab the header service reports as active, not the raw query value.
            var helper = DIContainerAccessor.Get<IObjectHeaderDetailService>().GetHeaderDetailModelAsync(id, tab, type, tabMode, false, false).GetAwaiter().GetResult();
            tab = helper.ActiveTab;
            var isTemplate = node.IsTemplate;

            switch (tab)
            {
                // Each known tab maps to its own command set, and its helper gets the node id and
                // class id. Some helpers also get extra flags.
                case "relatedTickets":
                    model = Commands.CommandsWrapper.SetCommands(Commands.CommandsForPage.ObjectDetailRelatedTickets,
                        new Commands.ObjectDetailRelatedTicketsHelper(id, classid, isNewPage));
                    break;
                case "diary":
                    model = Commands.CommandsWrapper.SetCommands(Commands.CommandsForPage.ObjectDetailDiary,
                        new Commands.ObjectDetailDiaryHelper(id, classid, isNewPage, isTemplate));
                    break;
                case "childObjects":
                    model = Commands.CommandsWrapper.SetCommands(Commands.CommandsForPage.ObjectDetailChildOjects,
                        new Commands.ObjectDetailChildObjectsHelper(id, classid, isNewPage, isTable));
                    break;
                case "relations":
                    model = Commands.CommandsWrapper.SetCommands(Commands.CommandsForPage.ObjectDetailRelations,
                        new Commands.ObjectDetailRelationsHelper(id, classid, isNewPage, tabMode == DetailTabMode.Relations));
                    break;
                // The software commands also need to know whether the node is a computer or
                // computer set, and whether it lies in the recycle bin.
                case "software":
                    var computersExists = objectsService.GetComputersOrComputerSets(new List<int>() { id }).Any();
                    var objectIsInRecycleBin = objectsService.IsSomeObjectInDiscardedAssessOfRecycleBin([id]);
                    model = Commands.CommandsWrapper.SetCommands(Commands.CommandsForPage.ObjectDetailSoftware,
                        new Commands.ObjectDetailSoftwareHelper(id, classid, isNewPage, computersExists, objectIsInRecycleBin));
                    break;
                case "attachments":
                    // The attachments helper is given the user's Modify right on the object and
                    // whether any document folder is readable.
                    model = Commands.CommandsWrapper.SetCommands(Commands.CommandsForPage.ObjectDetailAttachments,
                        new Commands.ObjectDetailAttachmentsHelper(id, classid, isNewPage, ObjectRight.CheckForUser(PersonPrincipal.CurrentPersonId, id, API.AM.Model.ObjectRight.Right.Modify), DIContainerAccessor.Get<IDocumentFolderService>().CanUserReadAnyDocumentFolder()));
                    break;
                case "property":
                    model = Commands.CommandsWrapper.SetCommands(Commands.CommandsForPage.ObjectDetailProperties,
                        new Commands.ObjectDetailPropertiesHelper(id, classid, isNewPage, isTemplate));
                    break;
                // An unrecognized tab falls back to the custom command set, with the template flag
                // forced to false.
                default:
                    model = Commands.CommandsWrapper.SetCommands(Commands.CommandsForPage.ObjectDetailCustom,
                        new Commands.ObjectDetailPropertiesHelper(id, classid, isNewPage, false));
                    break;
            }

            return PartialView("~/Views/Shared/Commands/_Commands.cshtml", model);
        }

        [HttpGet]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "AnyAMRole,TemplateAccessUser", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public ActionResult GetDetailHeader(int id, string tab = "property", string type = "object", DetailTabMode tabMode = DetailTabMode.None, bool disableRelationsMap = false)
        {
            if (!PersonPrincipal.Current.LocalIdentity.HaveNodeReadRight(id))
            {
                return new StatusCodeResult((int)HttpStatusCode.Forbidden);
            }

            // Header building is delegated entirely to the header service. This action only adds
            // the read check and picks the partial view.
            var model = DIContainerAccessor.Get<IObjectHeaderDetailService>().GetHeaderDetailModelAsync(id, tab, type, tabMode, disableRelationsMap, true).GetAwaiter().GetResult();
            
            return PartialView("~/Views/Shared/Detail/_DetailHeader.cshtml", model);
        }

        [HttpGet]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "AnyAMRole,TemplateAccessUser", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public async Task<ActionResult> GetTabCountsAsync(int id, string tab = null)
        {
            // Non-positive ids are rejected with 400 before the rights check runs.
            if (id <= 0)
            {
                return new StatusCodeResult((int)HttpStatusCode.BadRequest);
            }

            if (!PersonPrincipal.Current.LocalIdentity.HaveNodeReadRight(id))
            {
                return new StatusCodeResult((int)HttpStatusCode.Forbidden);
            }

            // With tab null, every count is computed. With a tab name, only that entry is filled.
            // Keys are left out when their module is not activated or the software permission is
            // false, so the client has to handle a missing key.
            var counts = new Dictionary<string, int>();
            if (tab == null || tab == "childObjects")
            {
                // Each count is awaited in turn, and all use RequestAborted so an aborted request
                // stops the remaining queries.
                counts["childObjects"] = await this.objectService.GetChildrenCountAsync(id, HttpContext.RequestAborted);
            }

            if (tab == null || tab == "relations")
            {
                if (ActivationHelper.IsConfigurationManagementActivated)
                {
                    counts["relations"] = await this.objectService.GetRelationsCountAsync(id, HttpContext.RequestAborted);
                }
            }

            if (tab == null || tab == "software")
            {
                if (ObjectDetailSoftwareTabModel.Permissions)
                {
                    counts["software"] = await this.objectService.GetSoftwareCountAsync(id, HttpContext.RequestAborted);
                }
            }

            if (tab == null || tab == "relatedTickets")
            {
                if (ActivationHelper.IsSdActivated)
                {
                    counts["relatedTickets"] = await this.objectService.GetTicketsCountAsync(id, HttpContext.RequestAborted);
                }
            }

            if (tab == null || tab == "attachments")
            {
                counts["attachments"] = await this.objectService.GetAttachmentsCountAsync(id, HttpContext.RequestAborted);
            }

            if (tab == null || tab == "objectRules")
            {
                counts["objectRules"] = await this.objectRuleService.GetCountForTemplateAsync(id, HttpContext.RequestAborted);
            }

            return Json(counts);
        }

        [HttpGet]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "AnyAMRole,TemplateAccessUser", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public ActionResult GetDetailContent(int id, string tab = "property", string type = "object", DetailTabMode tabMode = DetailTabMode.None)
        {
            if (!PersonPrincipal.Current.LocalIdentity.HaveNodeReadRight(id))
            {
                if (IsAjaxRequest)
                {
                    // AJAX callers get an inline "access denied" fragment with a normal status.
                    // Other callers get a Forbidden exception carrying the node id.
                    return Content("<div class=\"detail-no-content\">" + Localization.AccessDeniedToViewObject + "</div>");
                }
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.AccessDeniedToNode, id));
            }

            // The comment-for-recipient check runs only for the property tab. Every other tab
            // passes false.
            var isCommentForRecipientUsed = false;
            if (tab == "property")
                isCommentForRecipientUsed = objectsService.IsCommentForRecipientUsed([id]);
            var model = DIContainerAccessor.Get<IObjectDetailContentService>().GetDetailContentModelAsync(id, tab, type, tabMode, isCommentForRecipientUsed, HttpContext.RequestAborted).GetAwaiter().GetResult();
            
            // The object-rules tab model is wrapped in its own view model. Every other tab model
            // is passed to its view path unchanged.
            if (model.TabDetail is ObjectDetailObjectRulesTabModel objectRules)
            {
                var vm = new ObjectDetailObjectRulesTabViewModel(objectRules);
                return PartialView(model.TabDetail.Path, vm);
            }

            return PartialView(model.TabDetail.Path, model.TabDetail);
        }
        #region Objects Commands

        /// <summary>
        /// Prilepenie.
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="destinationId"></param>
        [HttpPost]
        public ActionResult Paste(int nodeId, int destinationId, bool template = false)
        {
            try
            {
                // For templates, a destination of 0 means the templates root.
                if (template && destinationId == 0)
                    destinationId = Mimerex.API.AM.Object.GetSpecialObject(Code.TemplatesRoot).intNodeId;

                // A destination that GetById does not return yields null here, which counts as not
                // removed.
                var isDestinationRemoved = API.AM.Object.GetById(PersonPrincipal.CurrentPersonId, destinationId)?.IsRemoved ?? false;

                // Pasting into the trash or into a removed object copies nothing and returns 0. A
                // copy returns 1, and an exception returns its message string, so the client must
                // tell these three apart.
                if (destinationId != API.AM.Object.GetSpecialObject(Code.Trash).intNodeId && !isDestinationRemoved)
                {
                    Mimerex.API.AM.Object.Copy(PersonPrincipal.CurrentPersonId, nodeId, destinationId);
                    return Json(1);
                }

                return Json(0);
            }
            catch (System.Exception ex)
            {
                return Json(ex.Message);
            }
        }

        [HttpPost]
        public async Task<ActionResult> EmptyRecycleBinAsync(bool forceCheck = false, CancellationToken cancellationToken = default)
        {
            try
            {
                // The whole operation is synchronous. Task.FromResult only wraps the JSON result
                // for the async signature.
                this.apiObjectService.EmptyRecycleBin(PersonPrincipal.CurrentPersonId, forceCheck);

                return await Task.FromResult<ActionResult>(Json(new
                {
                    succes = false
                }));
            }
            catch (InvalidOperationException ex)
            {
                // An InvalidOperationException becomes a warning. yesOption is true only when
                // forceCheck was false, so the client can offer to retry with forceCheck set. CRLF
                // line breaks become HTML breaks for display.
                return await Task.FromResult<ActionResult>(Json(new
                {
                    warning = true,
                    yesOption = !forceCheck,
                    message = ex.Message.Replace("\r\n", "<br />")
                }));
            }
            catch (System.Exception ex)
            {
                // Any other failure is reported as a warning with no retry option, and its message
                // is left unchanged.
                return await Task.FromResult<ActionResult>(Json(new
                {
                    warning = true,
                    yesOption = false,
                    message = ex.Message
                }));
            }
        }


        #endregion

        /// <summary>
        /// Vratenie formulara pre editaciu property.
        /// propertyString je v tomto formate: groupId#propertyId#isTemplate#parentId
        /// </summary>
        public ActionResult EditPropertyValue(string propertyString)
        {
            // The help link points to the object properties page.
            ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/objects/object/properties");
            var model = propertyModel.ToEditPropertyValue(propertyString);
            // The comment-for-recipient field appears only when the edited kind has the matching
            // code and that field is in use on this node.
            model.ShowCommentForRecipient = model.KindCode == CommentForRecipientKindCode
                && objectsService.IsCommentForRecipientUsed([model.NodeId]);
            return PartialView("~/Views/AM/Object/_EditPropertyValue.cshtml", model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult EditPropertyValue(EditPropertyValueViewModel model)
        {
            try
            {
                // Validation runs in two stages. Binding errors skip the save, and
                // EditPropertyValue may add further errors to ModelState. Either way the second
                // check sends the form back with its messages.
                if (ModelState.IsValid)
                {
                    propertyModel.EditPropertyValue(model, ModelState);
                }
                if (!ModelState.IsValid)
                {
                    return PartialView("~/Views/AM/Object/_EditPropertyValue.cshtml", model);
                }
            }
            catch (Exception)
            {
                // Any exception re-renders the form with the posted values instead of returning an
                // error status.
                return PartialView("~/Views/AM/Object/_EditPropertyValue.cshtml", model);
            }
            return Json(1);//"pozitivna odpoved
        }

        [HttpPost]
        public ActionResult EditPropertyValueGrid(string rowData, string value)
        {
            // rowData is parsed the same way as propertyString in the GET editor, and value is
            // then applied to the resulting model.
            var model = propertyModel.ToEditPropertyValue(rowData);
            var result = propertyModel.EditPropertyValue(model, value);

            // A cybersecurity message takes precedence, and validation errors are not reported
            // when one is present.
            if (!string.IsNullOrEmpty(model.CybersecurityErrorMessage))
            {
                return Json(new
                {
                    cybersecurityFail = model.CybersecurityErrorMessage
                });
            }
            else if (result.Errors.Any())
            {
                var errors = result.Errors;
                // Errors are joined with commas and HTML-encoded before newlines become breaks, so
                // only the inserted breaks remain markup. For example, ["A", "B<c>"] becomes
                // "A,B&lt;c&gt;".
                var rememberErrors = string.Join(',', errors);
                var returnErrors = HttpUtility.HtmlEncode(rememberErrors).ReplaceNewLinesWithBr();

                return Json(new
                {
                    validationFail = returnErrors
                });
            }

            // On success the grid gets both the display text and the numeric value.
            return Json(new
            {
                displayValue = result.DisplayValue,
                doubleValue = result.PropertyDoubleValue
            });
        }

        public ActionResult IsRequiredAlertActive(int nodeId)
        {
            // Unlike the detail actions, a missing read right throws an exception here instead of
            // returning a status code.
            if (!PersonPrincipal.CurrentPerson.HaveNodeRights(nodeId, tPerson.NodeRights.Read))
            {
                throw new UnauthorizedObjectOperationException(Localization.DontHavePermissionToObject);
            }
            var obj = objectService.GetByIdOrNotExists(nodeId);
            // Hidden objects never show either alert. The icon carries the alert marker if either
            // flag is visible.
            var isVisibleRequiredProperty = obj.RequiredPropertyAlert && obj.IsHidden == false;
            var isVisibleRequiredRelationFied = obj.RequiredRelationFieldAlert && obj.IsHidden == false;
            return Json(new
            {
                iconHtml = ObjectsTreeHelper.BuildIconHtml(obj.lintIconId.ToString(), isVisibleRequiredProperty || isVisibleRequiredRelationFied),
                isVisibleRequiredProperty,
                isVisibleRequiredRelationFied
            });
        }

        public ActionResult GetPropertyDefinition(int kindId, bool isTemplate, bool isEdit, bool isMultiselect, string selectedObjectIds)
        {
            tblKindLoc kind = propertyDefinitionService.GetById(kindId);

            // Every selected object must be readable. If selectedObjectIds is empty, the check is
            // skipped.
            var objectIds = selectedObjectIds.ToIntList(',');
            if (!string.IsNullOrEmpty(selectedObjectIds) && !HasReadRightForAll(objectIds))
            {
                return new StatusCodeResult((int)HttpStatusCode.Forbidden);
            }
            var vm = new EditPropertyValueViewModel()
            {
                KindId = kindId,
                ValueKindId = kind.lintValueKindId,
                GlobalScope = kind.bolGlobalScope,
                KindCode = kind.intKindCode,
                KindDataTypeId = kind.KindDataTypeId,
                Name = kind.txtName,
                ColumnName = kind.ColumnName,
                Inherit = !((kind.intFlags & LocalPropertyFlag) == LocalPropertyFlag),
                MandatoryForAll = kind.RequiredForAllClasses,
                Mandatory = kind.RequiredForAllClasses,
                Precision = kind.Precision,
                IsTemplate = isTemplate,
                IsEdit = isEdit,
                IsMultiselect = isMultiselect,
                CanModify = false,
                SelectedObjectIds = selectedObjectIds,
                SelectOnly = kind.bSelectOnly,
                ShowCommentForRecipient = kind.intKindCode == CommentForRecipientKindCode
                    && objectsService.IsCommentForRecipientUsed(objectIds),
            };

            if (!string.IsNullOrEmpty(selectedObjectIds))
            {

                // Global asset administrators, administrators and settings managers may always
                // modify. Other users are checked per object below.
                vm.CanModify = PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.AssetAdministrators, true)
                    || PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.Administrator, true)
                    || PersonPrincipal.CurrentPerson.IsSettingsManager();

                // The view model is passed to GetPropertyValue along with the selected ids and the
                // kind.
                GetPropertyValue(selectedObjectIds, kind, vm);


                // Per-object rights are checked only when no global role applies. Once one object
                // grants Modify on this kind, the inner condition stops further right lookups,
                // though the loop keeps iterating. For example, with ids 5 and 7, if 5 denies and
                // 7 grants, CanModify ends true.
                if (!vm.CanModify)
                {
                    // Assert if user has modify right for selectedObject property
                    foreach (var selectedObject in objectIds)
                    {
                        if (!vm.CanModify)
                            vm.CanModify = API.AM.ObjectProperty.HasObjectPropertyRight(selectedObject, kindId, PersonPrincipal.CurrentPersonId, API.AM.Model.PropertyRight.Right.Modify);
                    }
                }
            }

            return PartialView("~/Views/AM/Object/_EditPropertyValueCommon.cshtml", vm);
        }

        public ActionResult GetPropertyDefinitions(string kindIds, bool isTemplate, string selectedObjectIds)
        {
            bool hasGlobal = false;
            bool hasLocal = false;
            // objectIds holds kind ids parsed from kindIds, not object ids.
            var objectIds = kindIds.ToIntList(',');
            // After the loop, kind holds the last kind looked up. It is used only when exactly one
            // kind was given. With no kind ids it stays a new empty instance.
            tblKindLoc kind = new tblKindLoc();
            foreach (int id in objectIds)
            {
                kind = propertyDefinitionService.GetById(id);
                // Here the local flag is tested as a bit, as in GetPropertyDefinition, so a kind
                // with other flags set as well is counted as local in both places.
                if ((kind.intFlags & LocalPropertyFlag) == LocalPropertyFlag)
                    hasLocal = true;
                else
                    hasGlobal = true;
            }

            // Inherit is null when the kinds are mixed, or when no kind ids were given, because
            // then both flags stay false. It is true when all kinds are global and false when all
            // are local.
            var vm = new EditPropertyValueViewModel()
            {
                Inherit = (hasGlobal == hasLocal) ? (bool?)null : hasGlobal,
                HasMultipleProperties = true,
                IsTemplate = isTemplate,
            };
            // With several kinds, only the global roles decide CanModify. There is no per-object
            // right check here.
            vm.CanModify = PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.AssetAdministrators, true)
                || PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.Administrator, true)
                || PersonPrincipal.CurrentPerson.IsSettingsManager();

            // A single kind is edited like GetPropertyDefinition: the selected objects must be
            // readable and its current value is loaded. Several kinds only get the shared flags
            // set above.
            if (objectIds.Count == 1)
            {
                if (!string.IsNullOrEmpty(selectedObjectIds) && !HasReadRightForAll(selectedObjectIds.ToIntList(',')))
                {
                    return new StatusCodeResult((int)HttpStatusCode.Forbidden);
                }

                vm.HasMultipleProperties = false;
                vm.KindDataTypeId = kind.KindDataTypeId;
                vm.KindId = kind.intKindId;
                vm.ValueKindId = kind.lintValueKindId;
                vm.SelectOnly = kind.bSelectOnly;
                GetPropertyValue(selectedObjectIds, kind, vm);
            }

            return PartialView("~/Views/AM/Object/_EditPropertyValueCommon.cshtml", vm);
        }

        /// <summary>
        /// Stops at the first node without read right. For an empty sequence, LINQ All returns
        /// true.
        /// </summary>
        private static bool HasReadRightForAll(IEnumerable<int> nodeIds)
        {
            return nodeIds.All(nodeId => PersonPrincipal.Current.LocalIdentity.HaveNodeReadRight(nodeId));
        }
    }
}
