/*
 * Serves the asset-management object screens: pasting copies of objects, emptying the recycle bin,
 * viewing and saving property values on one or several objects, reporting an object's alert state,
 * names and parent path, serving object icons, and opening the new-object dialog. Most actions
 * return JSON for client scripts; the rest render partial views. Property editing has two steps.
 * GET actions build an EditPropertyValueViewModel from a property definition or a serialized row
 * string. POST actions hand the model back to the shared propertyModel, which saves it and reports
 * problems through ModelState, an EditResult or the model's CybersecurityErrorMessage. The
 * class-level AccessAuthorize requires an AM role and the AM module for every action except Icon,
 * which overrides it.
 */
using Mimerex.API.AM.Exceptions;
using Mimerex.API.AM.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;
using Mimerex.Global;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.Exceptions;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.AM.Property;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Objects;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.ViewModels.AM;
using Mimerex.WebApp.ViewModels.AM.Object;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace Mimerex.WebApp.Controllers.AM.Object;

using PropertyModel = Models.AM.Property.PropertyModel;
using ObjectClassCode = API.AM.Model.ObjectClass.Code;

[AccessAuthorize(Roles = "AnyAMRole", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
public partial class ObjectController : Infrastructure.Controller
{
    private readonly IObjectService objectService;
    private readonly IObjectsService objectsService;
    private readonly IObjectAttachmentService objectAttachmentService;
    private readonly IPropertyService propertyService;
    private readonly IPropertyDefinitionService propertyDefinitionService;
    private readonly IObjectTypeRepository objectTypeRepository;
    private readonly IIconService iconService;
    private readonly INoticeService noticeService;
    private readonly ISoftwareLicenseService softwareLicenseService;
    private readonly API.AM.Service.Interfaces.IObjectPropertyService objectPropertyService;
    private readonly IObjectRulesService objectRuleService;
    private readonly IObjectRelationService objectRelationService;
    private readonly API.AM.Service.Interfaces.IObjectService apiObjectService;
    private readonly ICurrentPersonService currentPersonService;
    private readonly ICommandsWrapperService commandsWrapperService;
    /// <summary>
    /// Built once per controller instance in the constructor; every action that parses a serialized
    /// property string or saves a property value goes through it.
    /// </summary>
    private PropertyModel propertyModel { get; set; }

    public ObjectController(IObjectService objectService, IObjectsService objectsService, IObjectAttachmentService objectAttachmentService,
                            IPropertyService propertyService, IPropertyDefinitionService propertyDefinitionService, IObjectTypeRepository objectTypeRepository,
                            IIconService iconService, INoticeService noticeService, ISoftwareLicenseService softwareLicenseService, API.AM.Service.Interfaces.IObjectPropertyService objectPropertyService,
                            IObjectRulesService objectRuleService, IObjectRelationService objectRelationService, API.AM.Service.Interfaces.IObjectService apiObjectService,
                            ICurrentPersonService currentPersonService, ICommandsWrapperService commandsWrapperService)
        : base("objects", AppIds.AM)
    {
        this.commandsWrapperService = commandsWrapperService;
        // Uses the constructor parameters rather than the fields, so it does not depend on the
        // assignments that follow.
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
        this.currentPersonService = currentPersonService;
    }

    [HttpPost]
    public ActionResult Paste(int nodeId, int destinationId, bool template = false)
    {
        try
        {
            // A template paste with no destination is redirected into the template catalog special
            // object.
            if (template && destinationId == 0)
            {
                destinationId = API.AM.Object.GetSpecialObject(ObjectClassCode.TemplateCatalog)
                                        .intNodeId;
            }

            // A destination the current person cannot load yields null and is treated as not
            // removed, so the copy is still attempted.
            bool destinationObjectRemoved = API.AM.Object.GetById(PersonPrincipal.CurrentPersonId, destinationId)?.IsRemoved ?? false;

            // Copies are refused into the item catalog and into removed destinations.
            if (destinationId != API.AM.Object.GetSpecialObject(ObjectClassCode.ItemCatalog).intNodeId
                && !destinationObjectRemoved)
            {
                API.AM.Object.Copy(PersonPrincipal.CurrentPersonId, nodeId, destinationId);
                return Json(1);
            }
            else
            {
                return Json(0);
            }
        }
        catch (Exception ex)
        {
            return Json(ex.Message);
        }
    }

    [HttpPost]
    public async Task<ActionResult> EmptyRecycleBinAsync(bool forceCheck = false, IEnumerable<int> excludeIds = null, bool rulesConfirmed = false, CancellationToken cancellationToken = default)
    {
        try
        {
            // The service does the work synchronously; the results below are only wrapped in
            // completed tasks.
            apiObjectService.EmptyRecycleBin(currentPersonId: PersonPrincipal.CurrentPersonId, forceCheck, excludeIds, rulesConfirmed: rulesConfirmed);

            return await Task.FromResult(Json(new
            {
                Error = false
            }));
        }
        catch (ObjectsUsedInRulesException objectsUsedException)
        {
            // ShowIgnore is offered only while rules have not yet been confirmed, so a second
            // confirmed call that still fails cannot loop.
            return await Task.FromResult(Json(new
            {
                Error = true,
                ShowIgnore = !rulesConfirmed,
                Message = Mimerex.Global.StringLib.ReplaceNewLinesWithBr(objectsUsedException.Message)
            }));
        }
        catch (ObjectsHaveResponsibilityIssuesException responsibilityException)
        {
            // Responsibility problems return the affected ids and a caption so the client can
            // offer removing the assignments and retry with forceCheck true.
            return await Task.FromResult(Json(new
            {
                Error = true,
                ShowIgnore = !forceCheck,
                Message = Mimerex.Global.StringLib.ReplaceNewLinesWithBr(responsibilityException.Message),
                ShowIgnoreCaption = Resources.Localization.RemoveResponsibilityAssignmentsTitle,
                AffectedObjectIds = responsibilityException.AffectedObjectIds
            }));
        }
        catch (InvalidOperationException ex)
        {
            return await Task.FromResult(Json(new
            {
                Error = true,
                ShowIgnore = false,
                Message = Mimerex.Global.StringLib.ReplaceNewLinesWithBr(ex.Message)
            }));
        }
        catch (Exception ex)
        {
            // Unlike the specific cases above, the generic message is returned without converting
            // newlines to line breaks.
            return await Task.FromResult(Json(new
            {
                Error = true,
                ShowIgnore = false,
                Message = ex.Message
            }));
        }
    }

    /// <summary>
    /// Opens the edit dialog for a single property value described by a serialized property string.
    /// </summary>
    public ActionResult EditPropertyValue(string propertyString)
    {
        ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/properties");
        EditPropertyValueViewModel model = propertyModel.ToEditPropertyValue(propertyString);
        // The comment-for-recipient option appears only for kind code 145 and only when the
        // service reports it in use for this node.
        model.ShowCommentForRecipient = model.KindCode == 145
                                      && objectsService.IsCommentForRecipientUsed(new[] { model.NodeId });

        return PartialView("~/Views/AM/Object/_EditPropertyValue.cshtml", model);
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public ActionResult EditPropertyValue(EditPropertyValueViewModel model)
    {
        try
        {
            // The second ModelState check is needed because EditPropertyValue can add errors of
            // its own; either source re-renders the form.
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
            // Any exception re-renders the form as submitted without adding an error message,
            // unlike EditPropertyPost.
            return PartialView("~/Views/AM/Object/_EditPropertyValue.cshtml", model);
        }
        return Json(1);
    }

    [HttpPost]
    public ActionResult EditPropertyValueGrid(string rowData, string value)
    {
        EditPropertyValueViewModel model = propertyModel.ToEditPropertyValue(rowData);
        var result = propertyModel.EditPropertyValue(model, value);

        if (!string.IsNullOrEmpty(model.CybersecurityErrorMessage))
        {
            return Json(new
            {
                Validation = model.CybersecurityErrorMessage
            });
        }
        if (result.Errors.Any())
        {
            return Json(new
            {
                Exception = StringLib.ReplaceNewLinesWithBr(HttpUtility.HtmlEncode(String.Join(',', result.Errors)))
            });
        }

        return Json(new
        {
            displayValue = result.DisplayValue,
            doubleValue = result.PropertyDoubleValue
        });
    }

    public ActionResult IsRequiredAlertActive(int nodeId)
    {
        // Requires read rights on the node before anything about it is returned.
        if (!PersonPrincipal.CurrentPerson.HaveNodeRights(nodeId, tPerson.NodeRights.Read))
        {
            throw new UnauthorizedObjectOperationException(Localization.DontHavePermissionToObject);
        }

        var node = objectService.GetByIdOrNotExists(nodeId);
        // Alerts are reported only for nodes that are not hidden.
        bool required = node.RequiredPropertyAlert && node.IsHidden == false;
        bool requiredRelationField = node.RequiredRelationFieldAlert && node.IsHidden == false;

        return Json(new
        {
            iconHtml = ObjectsTreeHelper.BuildIconHtml(node.lintIconId.ToString(), required || requiredRelationField),
            requiredPropertyAlert = required,
            requiredRelationFieldAlert = requiredRelationField
        });
    }

    /// <summary>
    /// Builds the edit form for one property definition and, when objects are selected, fills in
    /// their current value and whether the user may change it.
    /// </summary>
    public ActionResult GetPropertyDefinition(int kindId, bool isTemplate, bool isEdit, bool isMultiselect, string selectedObjectIds)
    {
        var kind = propertyDefinitionService.GetById(kindId, 0);
        List<int> ids = selectedObjectIds.ToIntList(',');
        EditPropertyValueViewModel viewModel = new EditPropertyValueViewModel
        {
            KindId = kindId,
            ValueKindId = kind.lintValueKindId,
            GlobalScope = kind.bolGlobalScope,
            KindCode = kind.intKindCode,
            KindDataTypeId = kind.KindDataTypeId,
            Name = kind.txtName,
            ColumnName = kind.ColumnName,
            Inherit = (kind.intFlags & 32) != 32,
            MandatoryForAll = kind.RequiredForAllClasses,
            Mandatory = kind.RequiredForAllClasses,
            Precision = kind.Precision,
            IsTemplate = isTemplate,
            IsEdit = isEdit,
            IsMultiselect = isMultiselect,
            CanModify = false,
            SelectedObjectIds = selectedObjectIds,
            SelectOnly = kind.bSelectOnly,
            ShowCommentForRecipient = kind.intKindCode == 145
                                   && objectsService.IsCommentForRecipientUsed(ids)
        };

        // With no selected objects CanModify stays false and no value is loaded.
        if (!string.IsNullOrEmpty(selectedObjectIds))
        {
            // Asset administrators, administrators and settings managers may modify regardless of
            // per-object rights.
            viewModel.CanModify = PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.AssetAdministrators, true)
                                  || PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.Administrator, true)
                                  || PersonPrincipal.CurrentPerson.IsSettingsManager();
            GetPropertyValue(selectedObjectIds, kind, viewModel);
            if (!viewModel.CanModify)
            {
                // Otherwise CanModify becomes true as soon as any selected object grants the
                // property right; after that the loop keeps iterating but makes no further calls.
                foreach (int id in ids)
                {
                    if (!viewModel.CanModify)
                    {
                        viewModel.CanModify = API.AM.ObjectProperty.HasObjectPropertyRight(id, kindId, PersonPrincipal.CurrentPersonId, PropertyRight.Right.None);
                    }
                }
            }
        }

        return PartialView("~/Views/AM/Object/_EditPropertyValueCommon.cshtml", viewModel);
    }

    /// <summary>
    /// Builds one form for several property definitions at once. The value and type details are
    /// filled in only when exactly one definition is given.
    /// </summary>
    public ActionResult GetPropertyDefinitions(string kindIds, bool isTemplate, string selectedObjectIds)
    {
        bool isInherit = false;
        bool isNonInherit = false;
        List<int> kindIdsList = kindIds.ToIntList(',');
        tblKindLoc kind = new tblKindLoc();
        // After the loop, kind holds the last definition fetched, which is the single one when the
        // list has one entry.
        foreach (int kindId in kindIdsList)
        {
            kind = propertyDefinitionService.GetById(kindId, 0);
            if ((kind.intFlags & 32) == 32)
            {
                isNonInherit = true; 
            }
            else
            {
                isInherit = true;
            }
        }
        EditPropertyValueViewModel viewModel = new EditPropertyValueViewModel
        {
            Inherit = isInherit == isNonInherit ? null : isInherit,
            HasMultipleProperties = true,
            IsTemplate = isTemplate,
            CanModify = PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.AssetAdministrators, true)
                        || PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.Administrator, true)
                        || PersonPrincipal.CurrentPerson.IsSettingsManager(),

        };

        // With an empty list, kind remains a freshly constructed tblKindLoc, but this branch is
        // skipped so it is never used.
        if (kindIdsList.Count == 1)
        {
            viewModel.HasMultipleProperties = false;
            viewModel.KindDataTypeId = kind.KindDataTypeId;
            viewModel.KindId = kind.intKindId;
            viewModel.ValueKindId = kind.lintValueKindId;
            viewModel.SelectOnly = kind.bSelectOnly;

            GetPropertyValue(selectedObjectIds, kind, viewModel);
        }

        return PartialView("~/Views/AM/Object/_EditPropertyValueCommon.cshtml", viewModel);
    }

    /// <summary>
    /// NodeId becomes the first selected id, or 0 when none are given. A single object gets its
    /// stored value, or null if it has no such property. Several objects get the value they share,
    /// if any.
    /// </summary>
    private void GetPropertyValue(string selectedObjectIds, tblKindLoc kind, EditPropertyValueViewModel viewModel)
    {
        List<int> ids = selectedObjectIds.ToIntList(',');
        viewModel.NodeId = ids.FirstOrDefault();
        if (ids.Count == 1)
        {
            viewModel.Value = propertyService.Get(viewModel.NodeId, kind.intKindId, kind.ColumnName)?.Value;
        }
        if (ids.Count > 1)
        {
            // IsPropertyCommon receives the raw comma-separated string, while the common-value
            // lookup takes the parsed list.
            viewModel.IsPresentOnAllObjects = propertyDefinitionService.IsPropertyCommon(kind.intKindId, selectedObjectIds);
            string value = propertyDefinitionService.GetCommonPropertyValue(kind.intKindId, ids);
            // An empty common value leaves Value unset, so differing values show as blank.
            if (!string.IsNullOrEmpty(value))
            {
                // Data type 2 values are passed through InitCommonPropertyDateValue before
                // display; all other types are used as returned.
                if (kind.KindDataTypeId == 2)
                {
                    viewModel.Value = propertyDefinitionService.InitCommonPropertyDateValue(value);
                }
                else
                {
                    viewModel.Value = value;
                }
            }
        }
    }

    [HttpPost]
    public ActionResult EditProperty(IEnumerable<int> nodeIds, string propertyString = null, bool isEdit = false)
    {
        bool isMultiselect = nodeIds.Count() > 1;
        tblNode objectTemplates = API.AM.Object.GetSpecialObject(ObjectClassCode.TemplateCatalog);
        bool isTemplate = objectService.IsChildOfParent(nodeIds.First(), objectTemplates.intNodeId);

        EditPropertyValueViewModel viewModel;
        // Without a property string the dialog opens blank for adding; with one, it opens the
        // existing property and IsEdit is forced true.
        if (propertyString == null)
        {
            viewModel = new EditPropertyValueViewModel
            {
                IsEdit = isEdit,
                IsMultiselect = isMultiselect
            };
        }
        else
        {
            viewModel = propertyModel.ToEditPropertyValue(propertyString);
            viewModel.IsEdit = true;
        }

        viewModel.ObjectIds = String.Join(",", nodeIds);
        viewModel.IsTemplate = isTemplate;

        viewModel.ShowCommentForRecipient = viewModel.KindCode == 145
                                         && objectsService.IsCommentForRecipientUsed(nodeIds);

        // The condition reduces to isTemplate or not isEdit. It reads the isEdit parameter, not
        // the model's IsEdit, so editing an existing property through propertyString with isEdit
        // false still shows the add-property help.
        ViewBag.HelpUrl = (isTemplate || (!isTemplate && !isEdit))
                          ? Help.GetUrl("ui/administration/asset-management/object-templates/detail/add-property")
                          : Help.GetUrl("ui/objects/object/properties");

        return PartialView("~/Views/AM/Object/_EditProperty.cshtml", viewModel);
    }

    [HttpPost]
    public ActionResult EditPropertyPost(EditPropertyValueViewModel model)
    {
        try
        {
            PropertyModel.EditResult checkPropValid = propertyModel.EditPropertyValue(model, ModelState);
            if (!string.IsNullOrEmpty(model.CybersecurityErrorMessage))
            {
                return Json(new
                {
                    Validation = model.CybersecurityErrorMessage
                });
            }
            // Warnings are checked before ModelState, so a result with warnings returns its errors
            // and warnings as JSON even if the model state is invalid.
            if (checkPropValid.Warnings.Any())
            {
                return Json(new
                {
                    Exception = checkPropValid.Errors,
                    Warning = checkPropValid.Warnings
                });
            }
            if (!ModelState.IsValid)
            {
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/object-templates/detail/manage-property");
                return PartialView("~/Views/AM/Object/_EditProperty.cshtml", model);
            }
        }
        catch (Exception ex)
        {
            // The exception message is added as a model-level error so the re-rendered dialog
            // shows it.
            ModelState.AddModelError("", ex.Message);
            return PartialView("~/Views/AM/Object/_EditProperty.cshtml", model);
        }
        return Json(1);
    }

    public ActionResult RemoveProperty(int objectId, int kindId, bool forceRemove)
    {
        try
        {
            propertyService.Remove(objectId, kindId, forceRemove);
            // After a removal, required-property alerts are recalculated for every object of the
            // same class as this one, passed as a comma-joined id list; this step is skipped when
            // the removal throws.
            var nodeIds = objectsService.GetObjectIdsByClassIds(new[] { objectsService.GetObjectClassId(objectId) });
            objectPropertyService.CalculateRequiredPropertyAlert(string.Join(',', nodeIds));
        }
        catch (PropertyInUseException)
        {
            return Json(true);
        }

        return Json(false);
    }

    public ActionResult GetObjectName(int nodeId)
    {
        // A node the current person cannot load yields null for both names.
        var node = API.AM.Object.GetById(PersonPrincipal.CurrentPersonId, nodeId);
        bool isDefaultTemplate = false;
        if (node != null && node.IsTemplate)
        {
            // The default-template check is made only for templates; other objects are encoded as
            // non-default.
            isDefaultTemplate = objectTypeRepository.IsDefaultTemplate(nodeId);
        }

        string rawName = node?.txtName;
        string encodedName = ObjectsTreeViewModel.EncodeName(node?.txtName, isDefaultTemplate);

        return Json(new
        {
            name = rawName,
            htmlName = encodedName
        });
    }

    public ActionResult GetParentName(int nodeId)
    {
        // Returns the node's ancestors in the order GetNodePath yields them, each with an
        // HTML-encoded name and a link to its object page.
        IEnumerable<int> parentIds = API.AM.Object.GetNodePath(PersonPrincipal.CurrentPersonId, nodeId);
        var options = new List<object>();

        foreach (int id in parentIds)
        {
            var pathNode = API.AM.Object.GetById(PersonPrincipal.CurrentPersonId, id);
            // The node itself is excluded, as is any path entry the current person cannot load.
            if (pathNode != null && pathNode.intNodeId != nodeId)
            {
                options.Add(new
                {
                    id = pathNode.intNodeId,
                    name = System.Web.HttpUtility.HtmlEncode(pathNode.txtName),
                    url = this.Url.DefaultAction("Index", "Object/", new
                    {
                        nodeId = pathNode.intNodeId
                    })
                });
            }
        }

        return Json(options);
    }

    /// <summary>
    /// Responses are cached on the client for int.MaxValue seconds, separately for each query
    /// string. The AM module is still required, but no AM role is.
    /// </summary>
    [Microsoft.AspNetCore.Mvc.ResponseCache(Location = ResponseCacheLocation.Client, Duration = int.MaxValue, VaryByQueryKeys = new[] { "*" })]
    [OverrideAuthorization]
    [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
    public ActionResult Icon(int? Id)
    {
        // An id of null or 0 is treated as absent. For example, Id 0 or an icon with no SVG data
        // returns the default icon file, while an icon with SVG data returns its bytes.
        tblIcon icon = (Id == default(int) ? (int?)null : Id) is int id ? iconService.GetById(id) : null;
        if (icon?.Svg != null)
        {
            return new FileContentResult(icon.Svg, "image/svg+xml");
        }
        else
        {
            return this.File("~/img/defaultObjectIcon.svg", "image/svg+xml");
        }
    }

    public async Task<ActionResult> NewObject(NewObjectType type, int? parentId, int? targetId, int? ticketId, CancellationToken cancellationToken)
    {
        // The linked source cancels the parent lookup when either the caller's token fires or the
        // client aborts the request.
        CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, this.HttpContext.RequestAborted);
        NewObjectViewModel model = new NewObjectViewModel(type, parentId, targetId, ticketId)
        {
            ParentId = await objectService.GetNewObjectParentIdAsync(parentId, cts.Token)
        };

        ViewBag.HelpUrl = Help.GetUrl("ui/objects/new-object");
        return PartialView("~/Views/AM/Objects/_New.cshtml", model);
    }
}
