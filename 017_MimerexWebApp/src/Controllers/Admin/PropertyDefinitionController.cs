/*
 * Serves the admin pages for property definitions: detail, create and edit with validation,
 * deletion, value lists, value checks and security rights, plus JSON endpoints that feed the class
 * and property pickers. GET actions build a model from an id, turn it into a view model, set
 * ViewBag.HelpUrl and ViewBag.Navigation through the commands wrapper service, and render a view
 * or partial. POST actions convert the posted view model back with GetFromViewModel, save it, and
 * redirect to this controller's Index or to PopupEmpty when the form came from a popup. Both
 * suggestion endpoints accept a "suggestion" request for free-text search, capped at 50 rows per
 * list, and a "value" request that turns a delimited list of ids back into named entries.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Admin.PropertyDefinitions;
using Mimerex.WebApp.Models.AM.Property;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Nodes;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.ViewModels.Admin;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System.Net;
using KindRecognitionCodes = Mimerex.API.AM.Model.Kind.KindCode;

namespace Mimerex.WebApp.Controllers.Admin;

/// <summary>
/// Access needs one of these roles and the AM module; SuggestPropertyKind overrides this with a
/// wider role list.
/// </summary>
[AccessAuthorize(Roles = "Administrator, AssetAdministrator, SettingsManager",
    RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
public class PropertyDefinitionController : Infrastructure.Controller
{
    private readonly IPropertyDefinitionService propertyDefinitionService;
    private readonly IPropertyService propertyService;
    private readonly ICommandsWrapperService commandsWrapperService;

    public PropertyDefinitionController(
        IPropertyDefinitionService propertyDefinitionService,
        IPropertyService propertyService,
        ICommandsWrapperService commandsWrapperService)
        : base("PropertyDefinition", AppIds.Admin)
    {
        this.commandsWrapperService = commandsWrapperService;
        this.propertyDefinitionService = propertyDefinitionService;
        this.propertyService = propertyService;
    }

    /// <summary>
    /// A positive id loads the detail model, and the navigation commands get a serialized helper
    /// telling them which commands apply to this definition.
    /// </summary>
    public ActionResult Index(int id)
    {
        if (id > 0)
        {
            PropertyDefinitionDetailModel model = new PropertyDefinitionDetailModel()
                .Get(id);
            // ShowEditProperties is false for the Hidden data type, matching Edit GET, which
            // refuses Hidden with 403. ShowEditValueList is true only for Text definitions that
            // are not unique.
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.PropertyDefinitionsIndex,
                JsonConvert.SerializeObject(new PropertyDefinitionsHelper
                {
                    KindId = model.KindId,
                    Multiselect = false,
                    System = model.IsSystem,
                    ShowEditProperties = model.KindDataType != KindDataType.KindDataTypeIdEnum.Hidden,
                    ShowEditValueList = model.KindDataType == KindDataType.KindDataTypeIdEnum.Text && !model.IsUnique,
                }));
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/property-definitions/detail");
            return View("~/Views/Admin/PropertyDefinition/Index.cshtml",
                model.GetViewModel());
        }

        // A zero or negative id produces an empty response rather than an error or a redirect.
        return new EmptyResult();
    }

    /// <summary>
    /// Returns only the detail partial, with the same positive-id rule as Index.
    /// </summary>
    public ActionResult Detail(int id)
    {
        if (id > 0)
        {
            PropertyDefinitionDetailModel model = new PropertyDefinitionDetailModel()
                .Get(id);
            return PartialView("~/Views/Admin/PropertyDefinition/_Detail.cshtml",
                model.GetViewModel());
        }

        return new EmptyResult();
    }

    /// <summary>
    /// A null id means a new definition, which also picks the create-property help URL below. The
    /// name is prefilled only when it is non-empty, while fromTemplate overwrites the model's value
    /// on every call.
    /// </summary>
    public ActionResult Edit(int? id, string name, bool fromTemplate)
    {
        PropertyDefinitionEditModel model = new PropertyDefinitionEditModel()
            .Get(id);

        // predefined value for name
        if (!string.IsNullOrEmpty(name))
        {
            model.Name = name;
        }

        // predefined value for from template checkbox
        model.FromTemplate = fromTemplate;

        // The check runs after the model is loaded, so a Hidden definition is reported as 403
        // Forbidden instead of opening its edit form.
        if (model.DataTypeId == (int)KindDataType.KindDataTypeIdEnum.Hidden)
        {
            throw new CustomHttpException(HttpStatusCode.Forbidden,
                string.Format(Resources.Localization.CannotBeEdited));
        }
        ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk, null);
        ViewBag.HelpUrl = id is not null ? Help.GetUrl("ui/administration/asset-management/property-definitions/detail/edit") : Help.GetUrl("ui/administration/asset-management/property-definitions/create-property");
        return View("~/Views/Admin/PropertyDefinition/Edit.cshtml",
            model.GetViewModel());
    }

    /// <summary>
    /// Every check runs before ModelState.IsValid is tested, so the form shows all errors at once.
    /// For example, a Number with Precision 15 and an empty name gets two errors.
    /// </summary>
    [HttpPost]
    public ActionResult Edit(PropertyDefinitionEditViewModel model)
    {
        ViewBag.HelpUrl = model.Id is not null
            ? Help.GetUrl("ui/administration/asset-management/property-definitions/detail/edit")
            : Help.GetUrl("ui/administration/asset-management/property-definitions/create-property");
        // Done before conversion so editModel carries the forced DeleteWhenCopying value for
        // unique definitions.
        if (model.Unique)
        {
            // force DeleteWhenCopying 
            model.DeleteWhenCopying = true;
        }
        PropertyDefinitionEditModel editModel = PropertyDefinitionEditModel
            .GetFromViewModel(model);

        // A new definition has no Id yet and is checked with 0.
        if (propertyDefinitionService.NameOfPropertyAlreadyExists(editModel.Id ?? 0, editModel.Name))
        {
            ModelState.AddModelError("Name", Resources.Localization.PropertyWithThisNameAlreadyExists);
        }

        if (string.IsNullOrEmpty(editModel.Name))
        {
            ModelState.AddModelError("Name", Resources.Localization.FillInThisField);
        }

        if (!String.IsNullOrEmpty(model.Category) && !model.Category.IsValidCommaSeparatedString())
        {
            ModelState.AddModelError("Category", Resources.Localization.InvalidFormatWithoutExclamation);
        }

        // A null name makes the comparison false, so only the empty-name check above reports it; a
        // 256-character name fails here.
        if (editModel.Name?.Length > 255)
        {
            ModelState.AddModelError("Name", string.Format(Resources.Localization.StringMaxLength, string.Empty, 255));
        }

        // Applies only to Number data types with a supplied precision; 0 to 14 inclusive passes,
        // and a null precision skips the check.
        if (model.DataTypeId == (int)KindDataType.KindDataTypeIdEnum.Number
            && model.Precision.HasValue && (model.Precision < 0 || model.Precision > 14))
        {
            ModelState.AddModelError("Precision", Resources.Localization.DecimalPlacesError);
        }

        // Changes between Number and Date are blocked in both directions, judged by OldDataTypeId
        // from the posted form. Any other change of type passes these two checks.
        if (model.OldDataTypeId == (int)KindDataType.KindDataTypeIdEnum.Number && model.DataTypeId == (int)KindDataType.KindDataTypeIdEnum.Date)
        {
            ModelState.AddModelError("DataTypeId", Resources.Localization.NumberDataTypeCannotBeConvertedToDate);
        }

        if (model.OldDataTypeId == (int)KindDataType.KindDataTypeIdEnum.Date && model.DataTypeId == (int)KindDataType.KindDataTypeIdEnum.Number)
        {
            ModelState.AddModelError("DataTypeId", Resources.Localization.DateDataTypeCannotBeConvertedToNumber);
        }

        if (ModelState.IsValid)
        {
            // CreateOrUpdate returns the id of the saved definition, which drives both redirects.
            int id = editModel.CreateOrUpdate();
            if (model.Popup)
            {
                // The popup host gets the saved id, the grid to reload, and the suggest field to
                // refill with the new name; FromTemplate picks the property-list variant.
                return RedirectToAction("Index", "PopupEmpty",
                    new
                    {
                        backUpId = id,
                        viewToReload = "gridHelper",
                        formSuggest = model.FromTemplate ? "propertylistsuggest" : "propertysuggest",
                        autoSuggestText = editModel.Name
                    });
            }
            return RedirectToAction("Index", "PropertyDefinition", new { id });
        }
        else
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk, null);
            // The posted view model is re-rendered, so the data type choices are rebuilt from
            // editModel before the view is returned.
            model.AllDataTypes = editModel.GetDataTypesList();
            return View("~/Views/Admin/PropertyDefinition/Edit.cshtml",
                model);
        }
    }

    /// <summary>
    /// Tries every id even after a failure; error becomes true if any service Delete returns false,
    /// and an empty list reports no error.
    /// </summary>
    [HttpPost]
    public JsonResult Delete(IEnumerable<int> idsToDelete)
    {
        var error = false;
        foreach (var id in idsToDelete)
        {
            error |= !propertyDefinitionService.Delete(id);
        }

        return Json(new { error = error });
    }

    /// <summary>
    /// Loads the value list of the definition given by id for the full-page editor.
    /// </summary>
    public ActionResult ValueList(int id)
    {
        PropertyDefinitionValueListModel model = new PropertyDefinitionValueListModel(id);
        PropertyDefinitionValueListViewModel viewModel = model.GetViewModel();
        ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/property-definitions/detail/value-list");
        ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk, null);
        return View("~/Views/Admin/PropertyDefinition/ValueList.cshtml",
            viewModel);
    }

    /// <summary>
    /// Saves without any ModelState checks, then redirects to the definition's detail page or to
    /// PopupEmpty, both keyed by KindId.
    /// </summary>
    [HttpPost]
    public ActionResult ValueList(PropertyDefinitionValueListViewModel model)
    {
        PropertyDefinitionValueListModel valueListModel = PropertyDefinitionValueListModel
            .GetFromViewModel(model);
        valueListModel.UpdateValueList();
        if (model.Popup)
        {
            return RedirectToAction("Index", "PopupEmpty", new { id = model.KindId });
        }
        return RedirectToAction("Index", "PropertyDefinition", new { id = model.KindId });
    }

    /// <summary>
    /// True only if at least one value has visible text; whitespace-only entries count as empty,
    /// and a list without values gives false.
    /// </summary>
    public bool ValueListHasNonEmptyValues(int id)
    {
        IEnumerable<tblKindValue> values = propertyDefinitionService.GetValueListValues(id);
        return values.Any(v => !string.IsNullOrWhiteSpace(v.txtValue));
    }

    /// <summary>
    /// Loads the value-check settings of the definition given by id, following the same GET pattern
    /// as ValueList.
    /// </summary>
    public ActionResult ValueCheck(int id)
    {
        PropertyDefinitionValueCheckModel model = new PropertyDefinitionValueCheckModel(id);
        PropertyDefinitionValueCheckViewModel viewModel = model.GetViewModel();
        ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/property-definitions/detail/value-check");
        ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk, null);
        return View("~/Views/Admin/PropertyDefinition/ValueCheck.cshtml",
            viewModel);
    }

    /// <summary>
    /// Same save-then-redirect flow as the value list POST, with no validation in this action.
    /// </summary>
    [HttpPost]
    public ActionResult ValueCheck(PropertyDefinitionValueCheckViewModel model)
    {
        PropertyDefinitionValueCheckModel valueCheckModel = PropertyDefinitionValueCheckModel
            .GetFromViewModel(model);
        valueCheckModel.UpdateValueCheck();
        if (model.Popup)
        {
            return RedirectToAction("Index", "PopupEmpty", new { id = model.KindId });
        }
        return RedirectToAction("Index", "PropertyDefinition", new { id = model.KindId });
    }

    /// <summary>
    /// Lists the security rights of one definition, using the PropertySecurity command set for
    /// navigation.
    /// </summary>
    public ActionResult Security(int id)
    {
        PropertyDefinitionSecurityModel model = new PropertyDefinitionSecurityModel(id);
        PropertyDefinitionSecurityViewModel viewModel = model.GetViewModel();
        ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/property-definitions/detail/security");
        ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.PropertySecurity, null);
        return View("~/Views/Admin/PropertyDefinition/Security.cshtml",
            viewModel);
    }

    /// <summary>
    /// Opens one security right, identified by the definition id and the right id, in a partial
    /// editor.
    /// </summary>
    public ActionResult EditSecurityRight(int kindId, int kindRightId)
    {
        EditPropertyDefinitionSecurityModel model = new EditPropertyDefinitionSecurityModel(kindId, kindRightId);
        EditPropertyDefinitionSecurityViewModel viewModel = model.GetViewModel();
        ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/property-definitions/detail/security/permission");
        return PartialView("~/Views/Admin/PropertyDefinition/_Security.cshtml",
            viewModel);
    }

    /// <summary>
    /// Both ClassId and RoleId are required. On success the client receives Json(1); on failure it
    /// receives the partial HTML again with the errors, so the response type tells the two apart.
    /// </summary>
    [HttpPost]
    public ActionResult EditSecurityRight(EditPropertyDefinitionSecurityViewModel model)
    {
        if (!model.ClassId.HasValue)
        {
            ModelState.AddModelError("ClassId", Resources.Localization.FillInThisField);
        }
        if (!model.RoleId.HasValue)
        {
            ModelState.AddModelError("RoleId", Resources.Localization.FillInThisField);
        }
        if (ModelState.IsValid)
        {
            EditPropertyDefinitionSecurityModel editModel = EditPropertyDefinitionSecurityModel
                .GetFromViewModel(model);
            editModel.CreateOrUpdate();
        }
        else
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/property-definitions/detail/security/permission");
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.PropertySecurity, null);
            return PartialView("~/Views/Admin/PropertyDefinition/_Security.cshtml",
                model);
        }

        return Json(1);
    }

    /// <summary>
    /// A parameterless model is created only to run Delete on the given ids, and Json(1) is
    /// returned whatever Delete did.
    /// </summary>
    [HttpPost]
    public ActionResult DeleteSecurityRights(IEnumerable<int> ids)
    {
        EditPropertyDefinitionSecurityModel model = new EditPropertyDefinitionSecurityModel();
        model.Delete(ids);
        return Json(1);
    }

    /// <summary>
    /// Returns the service's backup name for the given definition id as JSON.
    /// </summary>
    [HttpGet]
    public ActionResult GetBackUpName(int kindId)
    {
        return Json(propertyDefinitionService.GetBackUpName(kindId));
    }

    /// <summary>
    /// Renders the class selector partial for one definition.
    /// </summary>
    public ActionResult PropertyDefinitionClasses(int kindId)
    {
        PropertyDefinitionClasses model = new PropertyDefinitionClasses(kindId);
        return PartialView("~/Views/Admin/PropertyDefinition/_ClassSelector.cshtml",
            model);
    }

    /// <summary>
    /// For "suggestion", classes matching Query for this kindId are returned, at most the first 50.
    /// For "value", each delimited id is looked up and ids with no result are skipped. Any other
    /// Type gives 400 Bad Request.
    /// </summary>
    [HttpPost]
    public async Task<JsonResult> SuggestClassForPropertyDefinitionAsync(SuggestClassModel model, int kindId, CancellationToken cancellationToken)
    {
        if (model.Type == "suggestion")
        {
            var dicts = tblDict.GetClassesForPropertyDefinition(kindId, model.Query);
            List<tblDict.SuggestDictModel> suggests = new List<tblDict.SuggestDictModel>();
            foreach (var dict in dicts.Take(50))
            {
                suggests.Add(new tblDict.SuggestDictModel()
                {
                    Id = dict.id,
                    Name = dict.Name,
                    IconId = dict.IconId,
                });
            }
            return Json(suggests);
        }
        else if (model.Type == "value")
        {
            // Only the first character of Delimiter is used. A null Query leaves values null, but
            // the loop below is guarded, so an empty or missing Query returns an empty list. Each
            // piece must parse as an int, for example "12,7" with delimiter "," gives lookups for
            // 12 and 7.
            string[] values = model.Query?.Split(model.Delimiter[0]);
            List<tblDict.SuggestDictModel> suggests = new List<tblDict.SuggestDictModel>();
            if (!string.IsNullOrEmpty(model.Query))
            {
                foreach (string value in values)
                {
                    // ReSharper disable once TooWideLocalVariableScope
                    var dict = await tblDict.GetSpecificClassSuggestionAsync(int.Parse(value), cancellationToken);
                    if (dict != null)
                    {
                        suggests.Add(new tblDict.SuggestDictModel()
                        {
                            Id = dict.Id,
                            Name = dict.Name,
                            IconId = dict.IconId,
                        });
                    }
                }
            }
            return Json(suggests);
        }
        else
        {
            throw new CustomHttpException(HttpStatusCode.BadRequest, $"Unrecognized ticket type {model.Type}");
        }
    }

    /// <summary>
    /// OverrideAuthorization replaces the class-level role list, so AssetManager and AssetReader
    /// users can also call this picker endpoint.
    /// </summary>
    [OverrideAuthorization]
    [AccessAuthorize(Roles = "Administrator, AssetAdministrator, SettingsManager, AssetManager, AssetReader",
        RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
    [HttpPost]
    public JsonResult SuggestPropertyKind(SuggestClassModel model,
        bool thisPropertyValue = false, bool excludeUserName = false,
        bool isEdit = false, string nodeIds = null, bool localize = false,
        int? specificKindDataTypeId = null, bool isValueList = false, int currentPropertyId = 0)
    {
        // This empty model is used only when thisPropertyValue is true, when it becomes a
        // localized "This property" entry with a null Id. The "value" branch maps id 0 to that
        // entry.
        SuggestPropertyKindModel thisPropertyModel = new SuggestPropertyKindModel();
        if (thisPropertyValue)
        {
            thisPropertyModel = new SuggestPropertyKindModel()
            {
                Id = null,
                Name = Resources.Localization.ThisProperty,
            };
        }

        // A value-list picker forces the Text data type filter, replacing any
        // specificKindDataTypeId the caller passed.
        if (isValueList)
        {
            specificKindDataTypeId = (int)KindDataType.KindDataTypeIdEnum.Text;
        }
        // Locale 0 is passed when localize is false.
        var localeId = localize ? PersonPrincipal.CurrentPerson.LocaleId() : 0;
        if (model.Type == "suggestion")
        {
            var exlcudedProperties = new List<int>() { (int)KindRecognitionCodes.Type, (int)KindRecognitionCodes.StateCode, (int)KindRecognitionCodes.StateCodeOid };
        
            IEnumerable<dynamic> kindsForGuiInEdit = Enumerable.Empty<dynamic>();
            IEnumerable<dynamic> distinctProperties = Enumerable.Empty<dynamic>();
            List<BaseTileModel> tileModels = new List<BaseTileModel>();
            // Edit mode needs node ids: the first 50 common properties of those nodes are listed
            // first. For several nodes, properties from GetDistinctProperties that are not among
            // the common ids follow under a group header saying they cannot be edited on all
            // selected nodes.
            if (isEdit && !string.IsNullOrEmpty(nodeIds))
            {
                exlcudedProperties.Add((int)KindRecognitionCodes.Size);
                kindsForGuiInEdit = propertyService.GetCommonProperties(nodeIds,
                    model.Query, localeId);
                var propertiesForExclude = kindsForGuiInEdit.Select(d => (int)d.id).ToList();
                foreach (var kind in kindsForGuiInEdit.Take(50))
                {
                    tileModels.Add(new SuggestPropertyKindModel
                    {
                        Id = kind.id,
                        Name = localize ? kind.LocalizedName : kind.Name,
                    });
                }
                // nodeIds is treated as comma-separated, so a single node id never gets the second
                // section.
                if (nodeIds.Contains(','))
                {
                    distinctProperties = propertyService.GetDistinctProperties(nodeIds,
                        model.Query, propertiesForExclude, localeId);
                    if (distinctProperties.Any())
                    {
                        tileModels.Add(new BaseTileModel
                        {
                            Name = Resources.Localization.PropertiesCannotBeEditedOnAllSelected,
                            RowType = SuggestionRowType.GroupName,
                        });
                        foreach (var distinct in distinctProperties.Take(50))
                        {
                            tileModels.Add(new SuggestPropertyKindModel
                            {
                                Id = distinct.id,
                                Name = localize ? distinct.LocalizedName : distinct.Name,
                            });
                        }
                    }
                }
            }
            else
            {
                // With excludeUserName false every suggestion passes the first filter; when true,
                // the listed kind codes are dropped, and a null KindCode is compared as 0. The
                // definition being edited is always removed by the currentPropertyId filter.
                IEnumerable<dynamic> kinds = 
        propertyDefinitionService.SuggestPropertyKinds(model.Query, localeId, specificKindDataTypeId, isValueList)
            .Cast<dynamic>()
            .Where(d =>
                !excludeUserName ||
                !exlcudedProperties.Contains(d.KindCode ?? 0))
            .Where(d => d.id != currentPropertyId);

                // The "This property" entry goes first and does not count toward the 50 results.
                if (thisPropertyValue)
                {
                    tileModels.Add(thisPropertyModel);
                }
                foreach (var kind in kinds.Take(50))
                {
                    tileModels.Add(new SuggestPropertyKindModel
                    {
                        Id = kind.id,
                        Name = localize ? kind.LocalizedName : kind.Name,
                    });
                }
            }

            // An empty result becomes a single NoResults row, so the "suggestion" response is
            // never an empty array.
            if (!tileModels.Any())
            {
                tileModels.Add(new BaseTileModel { RowType = SuggestionRowType.NoResults });
            }
            return Json(tileModels);
        }
        else if (model.Type == "value")
        {
            // In the "value" branch, id 0 becomes the "This property" entry only when
            // thisPropertyValue is set, and negative ids are ignored. A positive id is kept if
            // found and, when a data type filter is given, if its type matches. With a null filter
            // the comparison is the kind's type against itself and always passes.
            string[] values = model.Query?.Split(model.Delimiter[0]);
            List<SuggestPropertyKindModel> suggests =
                new List<SuggestPropertyKindModel>();
            if (!string.IsNullOrEmpty(model.Query))
            {
                foreach (string value in values)
                {
                    int kindValue = int.Parse(value);
                    if (kindValue == 0 && thisPropertyValue )
                    {
                        suggests.Add(thisPropertyModel);
                    } 
                    else if (kindValue > 0)
                    {
                        tblKindLoc kind = propertyDefinitionService
                            .GetById(kindValue, localeId);
                        if (kind is not null && (specificKindDataTypeId ?? kind.KindDataTypeId) == kind.KindDataTypeId)
                        {
                            suggests.Add(new SuggestPropertyKindModel()
                            {
                                Id = kind.intKindId,
                                Name = localize ? kind.LocalizedName : kind.txtName,
                            });
                        }
                    }
                }
            }
            return Json(suggests);
        }
        else
        {
            // Any Type other than "suggestion" or "value" is answered with 400 Bad Request.
            throw new CustomHttpException(HttpStatusCode.BadRequest, $"Unrecognized ticket type {model.Type}");
        }
    }
}
