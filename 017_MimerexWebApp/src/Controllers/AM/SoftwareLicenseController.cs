/*
 * Backs the software license screens: creating and editing a license, its detail page with tabs,
 * the products linked to it, assignments to objects, document links, relations to other licenses,
 * and the autocomplete lookups for licenses and organizations. Most actions first ask the static
 * License helper whether the user may read or manage the license id they received, and fail with
 * 403 when the answer is no. They then pass the work to ISoftwareLicenseService, or to
 * IAMDocumentService for document links. Dialog posts share one pattern: collect errors in
 * ModelState, call the service and answer JSON 1 on success, otherwise render the same partial
 * again with its errors. The detail page is assembled from separate requests for header, content,
 * command bar and tab counts, each keyed by the license id.
 */
using Mimerex.API.AM;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.AM.Licenses;
using Mimerex.WebApp.Models.AM.SoftwareLicenses;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.ViewModels;
using Microsoft.AspNetCore.Mvc;
using NLog;
using System.Net;

namespace Mimerex.WebApp.Controllers.AM;

/// <summary>
/// Controller-wide access rule based on roles and a required module combination. Delete and the GET
/// EditAsync replace it with their own CanModifyLicenses rule through OverrideAuthorization, and
/// the individual actions add per-license checks on top of whichever rule applies.
/// </summary>
[AccessAuthorize(Roles = "CanReadLicenses,AssetAdministrator",
    RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandSoftwareAssetManagement)]
public class SoftwareLicenseController(
    ISoftwareLicenseService licenseService,
    IAMDocumentService amDocumentService,
    IObjectsService objectsService,
    IDocumentFolderService documentFolderService,
    ICommandsWrapperService commandsWrapperService
)
    : Infrastructure.Controller("SoftwareLicense", AppIds.Admin)
{
    /// <summary>
    /// The primary-constructor services are kept in readonly fields. licenseService is also handed
    /// to several view models, which load their own data through it.
    /// </summary>
    private readonly IAMDocumentService amDocumentService = amDocumentService;
    private readonly ISoftwareLicenseService licenseService = licenseService;
    private readonly IObjectsService objectsService = objectsService;
    private readonly IDocumentFolderService documentFolderService = documentFolderService;
    private readonly ICommandsWrapperService commandsWrapperService = commandsWrapperService;

    /// <summary>
    /// Renders the empty add-products dialog for a license. If the manage check on licenseId fails,
    /// the action throws a 403 instead of rendering.
    /// </summary>
    [HttpGet]
    public ActionResult AddProducts(int licenseId, int? productId = null)
    {
        if (!License.CanUserManage(licenseId))
        {
            throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.CannotBeEdited));
        }

        ViewBag.HelpUrl = Help.GetUrl("ui/software/software-licenses/software-license/add-products");

        return PartialView("~/Views/AM/SoftwareLicense/Detail/_AddProducts.cshtml",
            new SoftwareLicenseAddProductsModel(licenseId));
    }

    [HttpPost]
    public ActionResult AddProducts(SoftwareLicenseAddProductsModel model)
    {
        if (!License.CanUserManage(model.SoftwareLicenseId))
        {
            throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.CannotBeEdited));
        }

        // Notes may be at most 255 characters. A null Notes passes, because comparing the null
        // result of the null-conditional Length with 255 yields false.
        if (model.Notes?.Length > 255)
        {
            ModelState.AddModelError($"Notes", string.Format(Resources.Localization.StringMaxLength, "", 255));
        }

        // Saving needs both a valid ModelState and a non-empty Products string. When Products is
        // empty, the dialog is shown again without any added error message.
        if (ModelState.IsValid && !string.IsNullOrEmpty(model.Products))
        {
            licenseService.AddProducts(model);
            // JSON 1 is the success answer that every dialog action here uses. On failure the
            // client receives the partial's HTML instead.
            return Json(1);
        }

        ViewBag.HelpUrl = Help.GetUrl("ui/software/software-licenses/software-license/add-products");
        return PartialView("~/Views/AM/SoftwareLicense/Detail/_AddProducts.cshtml", model);
    }

    /// <summary>
    /// Opens the bulk-edit dialog for the selected assignments of one license. It is posted rather
    /// than fetched because the assignment id list travels in the request.
    /// </summary>
    [HttpPost]
    public ActionResult AssignLicenseMultiEdit(int licenseId, IEnumerable<int> assignmentIds)
    {
        if (!License.CanUserManage(licenseId))
        {
            throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.CannotBeEdited));
        }

        ViewBag.HelpUrl = Help.GetUrl("ui/software/software-licenses/software-license/assign-license");
        // The multi-edit model receives licenseService in its constructor and loads the license
        // and the chosen assignments through it before the dialog renders.
        var assignLicensesMultiEditModel = new AssignLicenseMultiEditModel(licenseService);
        assignLicensesMultiEditModel.Load(licenseId, assignmentIds);
        return PartialView("~/Views/AM/SoftwareLicense/Detail/_AssignLicenseMulti.cshtml", assignLicensesMultiEditModel);
    }

    [HttpPost]
    public ActionResult AssignLicenseMultiEditPost(AssignLicenseMultiEditModel model)
    {
        if (!License.CanUserManage(model.LicenseId))
        {
            throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.CannotBeEdited));
        }

        // Both text fields have the same 255-character limit. A null value passes the check.
        if (model.InventoryNumber?.Length > 255)
        {
            ModelState.AddModelError($"InventoryNumber", string.Format(Resources.Localization.StringMaxLength, "", 255));
        }

        if (model.CostCenter?.Length > 255)
        {
            ModelState.AddModelError($"CostCenter", string.Format(Resources.Localization.StringMaxLength, "", 255));
        }

        if (ModelState.IsValid)
        {
            licenseService.EditAssignmentMulti(model);
            return Json(1);
        }

        // On failure, the posted id string is parsed back into AssignmentsIds so that the
        // redisplayed dialog still holds the same selection.
        model.AssignmentsIds = model.AssignmentsIdsString.ToIntList();

        return PartialView("~/Views/AM/SoftwareLicense/Detail/_AssignLicenseMulti.cshtml", model);
    }

    /// <summary>
    /// Opens the single-assignment dialog. A failed manage check here reports AccessDenied rather
    /// than CannotBeEdited.
    /// </summary>
    [HttpPost]
    public ActionResult AssignLicense(int licenseId, int? assignmentId = null)
    {
        if (!License.CanUserManage(licenseId))
        {
            throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Resources.Localization.AccessDenied));
        }

        ViewBag.HelpUrl = Help.GetUrl("ui/software/software-licenses/software-license/assign-license");
        // Load receives the license id, the optional assignment id and the service. The resulting
        // model is the one LicenseAssignment later receives back, with IsEdit choosing its edit or
        // create path.
        var model = new AssignLicenseViewModel();
        model.Load(licenseId, assignmentId, licenseService);
        return PartialView("~/Views/AM/SoftwareLicense/Detail/_AssignLicense.cshtml", model);
    }

    [HttpPost]
    public ActionResult LicenseAssignment(AssignLicenseViewModel model)
    {
        var licenseId = model.LicenseId;

        if (!License.CanUserManage(licenseId))
        {
            throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Resources.Localization.AccessDenied));
        }

        if (model.InventoryNumber?.Length > 255)
        {
            ModelState.AddModelError($"InventoryNumber", string.Format(Resources.Localization.StringMaxLength, "", 255));
        }

        if (model.ActivationKey?.Length > 1024)
        {
            ModelState.AddModelError($"ActivationKey", string.Format(Resources.Localization.StringMaxLength, "", 1024));
        }

        if (model.CostCenter?.Length > 255)
        {
            ModelState.AddModelError($"CostCenter", string.Format(Resources.Localization.StringMaxLength, "", 255));
        }

        // The Objects text is turned into ObjectIds with ToIntList. Both the count check and the
        // create loop below work from this list.
        model.ObjectIds = model.Objects.ToIntList();

        // The database model is built once, before validation. In create mode the same instance is
        // reused for every selected object, and only NodeId changes between calls.
        var databaseModel = model.ToDbModel();

        // Per-computer licenses need an AssignedCountPerComputer of at least 1, so a missing
        // value, 0 or a negative number all add an error.
        if (model.QuantityUnit == Mimerex.API.Common.Model.Database.tblLicHist.LicenseKind.PerComputer &&
            (!model.AssignedCountPerComputer.HasValue || model.AssignedCountPerComputer < 1))
        {
            ModelState.AddModelError("AssignedCountPerComputer", Resources.Localization.EnterPositiveInteger);
        }

        // When no object is selected, the count is taken as 1, so the requested amount is still
        // compared against the available licenses once.
        var countSelectedNodes = Math.Max(model.ObjectIds.Count(), 1);

        // Example: 3 selected objects with 2 per computer request 6, which fails when
        // AvailableCount is 5. A null AssignedCountPerComputer makes the product null, the lifted
        // comparison is then false, and no count error is added.
        if (model.ShouldCheckCount)
        {
            // assigning licenses - check count of selected Licenses
            if (model.AssignedCountPerComputer * countSelectedNodes > model.AvailableCount)
            {
                // The error is attached to ObjectId in edit mode and to Objects in create mode.
                ModelState.AddModelError(model.IsEdit ? "ObjectId" : "Objects",
                    Resources.Localization.NumberOfAssignedLicensesExceededLimit);
            }
        }

        if (!ModelState.IsValid)
        {
            return PartialView("~/Views/AM/SoftwareLicense/Detail/_AssignLicense.cshtml", model);
        }

        // Edit mode updates the one assignment and requires IsAtLeastOnFieldFilled. A
        // LicenseAlreadyAssignedException is shown as an error on ObjectId.
        if (model.IsEdit)
        {
            try
            {
                if (model.IsAtLeastOnFieldFilled())
                {
                    License.EditAssignment(databaseModel);
                }
                else
                {
                    ModelState.AddModelError("", Resources.Localization.FillAtLeastOneField);
                    return PartialView("~/Views/AM/SoftwareLicense/Detail/_AssignLicense.cshtml", model);
                }
            }
            catch (Mimerex.API.AM.Exceptions.LicenseAlreadyAssignedException)
            {
                ModelState.AddModelError("ObjectId", Localization.LicenseAlreadyAssigned);
                return PartialView("~/Views/AM/SoftwareLicense/Detail/_AssignLicense.cshtml", model);
            }
        }
        else
        {
            try
            {
                // Each selected object gets its own Assign call. For example, ObjectIds [4, 9]
                // assigns with NodeId 4 and then with NodeId 9 on the same database model.
                if (model.ObjectIds.Any())
                {
                    foreach (var id in model.ObjectIds)
                    {
                        databaseModel.NodeId = id;
                        License.Assign(databaseModel);
                    }
                }
                else
                {
                    // Without selected objects, Assign runs once with the database model as built,
                    // but only if at least one field is filled. Otherwise a form-level error is
                    // shown.
                    if (model.IsAtLeastOnFieldFilled())
                    {
                        License.Assign(databaseModel);
                    }
                    else
                    {
                        ModelState.AddModelError("", Resources.Localization.FillAtLeastOneField);
                        return PartialView("~/Views/AM/SoftwareLicense/Detail/_AssignLicense.cshtml", model);
                    }
                }
            }
            catch (Mimerex.API.AM.Exceptions.LicenseAlreadyAssignedException)
            {
            }
        }

        return Json(1);
    }

    /// <summary>
    /// Renders the automatic-assignment dialog, passing the optional filter into its model. No
    /// per-license check applies here.
    /// </summary>
    public ActionResult AutomaticAssignment(string filter = null)
    {
        ViewBag.HelpUrl = Help.GetUrl("ui/software/software-licenses/new-license/assign-automatically");
        var model = new AutomaticAssignmentModel();
        model.Filter = filter;
        return PartialView("~/Views/AM/SoftwareLicense/_AutomaticAssignment.cshtml", model);
    }

    /// <summary>
    /// Deletes several licenses in one call under the stricter modify rule.
    /// </summary>
    [HttpPost]
    [OverrideAuthorization]
    [AccessAuthorize(Roles = "CanModifyLicenses,AssetAdministrator",
        RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
    public ActionResult Delete(IEnumerable<int> ids)
    {
        // A null service result is sent as 1, the usual success answer. Any other result is
        // serialized to the client unchanged.
        var deleteResult = licenseService.Delete(ids);
        return Json((deleteResult == null) ? 1 : deleteResult);
    }

    /// <summary>
    /// Model binding matches the parameter name, so the request must send the ids under the name
    /// assignemntIds.
    /// </summary>
    [HttpPost]
    public ActionResult DeleteAssignment(int licenseId, IEnumerable<int> assignemntIds)
    {
        if (!License.CanUserManage(licenseId))
        {
            throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.CannotBeEdited));
        }

        // Assignments are deleted one at a time through License.DeleteAssignment, in the order
        // they arrive.
        foreach (var i in assignemntIds)
        {
            License.DeleteAssignment(i, null);
        }

        return Json(1);
    }

    /// <summary>
    /// A null id means a new license, which the user may open only if they may modify any license.
    /// With an id, the manage check on that license applies.
    /// </summary>
    [OverrideAuthorization]
    [AccessAuthorize(Roles = "CanModifyLicenses,AssetAdministrator",
        RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
    public async Task<ActionResult> EditAsync(int? id, int productId = 0, bool userOnly = false)
    {
        if ((id != null && !License.CanUserManage(id.Value)) || (id == null && !PersonPrincipal.CurrentPerson.UserCanModifyAnyLicenses()))
        {
            throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.CannotBeEdited));
        }

        var model = new SoftwareLicenseEditModel(licenseService)
        {
            IsOnlyForUser = userOnly
        };

        // The page's navigation holds only the OK submit command.
        ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);

        // An existing license is filled by LoadData, whose returned model replaces the one built
        // above. A new license gets the new-license help page instead.
        if (id != null)
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/software/software-licenses/software-license/edit");
            model = await model.LoadData(id.Value, licenseService);
        }
        else
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/software/software-licenses/new-license");
            // When the organization field is hidden, the first organization the user has rights to
            // is preset. FirstOrDefault gives the default value when the user has none.
            if (model.ShowOrganizationField == false)
            {
                model.Organization = licenseService.GetOrganizationsUserHasRightsTo(true).FirstOrDefault();
            }

            // A positive productId preselects that product for the new license. 0 or less leaves
            // ProductId as the model built it.
            if (productId > 0)
            {
                model.ProductId = productId;
            }
        }

        return View("~/Views/AM/SoftwareLicense/Edit.cshtml", model);
    }

    /// <summary>
    /// Saves a new or edited license. On success it redirects, and on any error it renders the edit
    /// page again.
    /// </summary>
    [HttpPost]
    public async Task<ActionResult> EditAsync(SoftwareLicenseEditModel model)
    {
        // The posted Id decides which rights rule applies, the same way as in the GET action, so a
        // posted form cannot bypass it.
        if (((model.Id != null) && !License.CanUserManage(model.Id.Value)) || ((model.Id == null) && !PersonPrincipal.CurrentPerson.UserCanModifyAnyLicenses()))
        {
            throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.CannotBeEdited));
        }


        // CustomCols starts from CustomColumns and is reset to it again when custom column
        // fetching reports the ModelErrorException message.
        model.CustomCols = model.CustomColumns;
        if (model.ProductId != 0) // and not "SAM"
        {
            // Within each date field the checks form an else-if chain, so a field gets at most one
            // message. Equal ValidFrom and ValidTo values, for example, fail the first ValidTo
            // test with the at-least-one-day message.
            if (model.ValidTo.HasValue && model.ValidFrom.Value >= model.ValidTo.Value)
            {
                ModelState.AddModelError("ValidTo", Localization.LicenseValidityMustBeAtLeastOneDay);
            }
            else if (model.ValidTo.HasValue && model.ValidTo.Date == null)
            {
                ModelState.AddModelError("ValidTo", Localization.FillInThisField);
            }
            else if (model.ValidTo.HasValue && !model.ValidTo.Validate())
            {
                ModelState.AddModelError("ValidTo", Localization.EnterDateInRightFormat);
            }

            if (model.ValidFrom.HasValue && model.ValidFrom.Date == null)
            {
                ModelState.AddModelError("ValidFrom", Localization.FillInThisField);
            }
            else if (model.ValidFrom.HasValue && !model.ValidFrom.Validate())
            {
                ModelState.AddModelError("ValidFrom", Localization.EnterDateInRightFormat);
            }

            if (model.UpgradeSupportTo.HasValue && model.UpgradeSupportTo.Date == null)
            {
                ModelState.AddModelError("UpgradeSupportTo", Localization.FillInThisField);
            }
            else if (model.UpgradeSupportTo.HasValue && !model.UpgradeSupportTo.Validate())
            {
                ModelState.AddModelError("UpgradeSupportTo", Localization.EnterDateInRightFormat);
            }

            // Quantity must be a positive integer. Null, 0 and negative values fail, and 1 passes.
            if (model.Quantity is null or < 1)
            {
                ModelState.AddModelError("Quantity", Localization.EnterPositiveInteger);
            }

            // An empty Organization counts as an error only when CanUserManageInOrganization
            // returns true for OrganizationNode.
            if (model.Organization == null && License.CanUserManageInOrganization(model.OrganizationNode))
            {
                ModelState.AddModelError("Organization", Localization.FillInThisField);
            }

            if (model.ActivationKey?.Length > 1024)
            {
                ModelState.AddModelError($"ActivationKey", string.Format(Resources.Localization.StringMaxLength, "", 1024));
            }

            if (model.InventoryNumber?.Length > 255)
            {
                ModelState.AddModelError($"InventoryNumber", string.Format(Resources.Localization.StringMaxLength, "", 255));
            }

            // An empty Name fails first. Only a non-empty name is then checked against the
            // 255-character limit.
            if (String.IsNullOrEmpty(model.Name))
            {
                ModelState.AddModelError("Name", Localization.FillInThisField);
            }
            else if (model.Name.Length > 255)
            {
                ModelState.AddModelError("Name", string.Format(Resources.Localization.StringMaxLength, "", 255));
            }
        }

        // A license already assigned to the same object is saved with AllowMultipleAssigment
        // switched on.
        if (model.IsAlreadyAssignedToSameObject)
        {
            model.AllowMultipleAssigment = true;
        }

        // Custom column values are validated and then fetched from the request under the
        // CustomCols prefix. Problems are reported into ModelState.
        if (model.CustomCols != null)
        {
            model.CustomCols.ValidateValues(ControllerContext.HttpContext, "CustomCols");
            try
            {
                model.CustomCols.FetchValues(ControllerContext.HttpContext, "CustomCols", ModelState);
            }
            catch (FormatException e)
            {
                // A FormatException carrying CustomColumns.ModelErrorException restores CustomCols
                // without adding an error. Any other message becomes a form-level error.
                if (e.Message.Equals(CustomColumns.ModelErrorException))
                {
                    model.CustomCols = model.CustomColumns;
                }
                else
                {
                    ModelState.AddModelError(string.Empty, e.Message);
                }
            }
            catch (Mimerex.API.SD.Exceptions.ValidationException ex)
            {
                // ValidationException names the field its message belongs to, so the error appears
                // next to that field.
                ModelState.AddModelError(ex.Field, ex.Message);
            }
        }


        // Custom column values are fetched once more directly before CreateOrUpdate, and only when
        // the model is valid.
        if (ModelState.IsValid)
        {
            try
            {
                if (model.CustomCols != null)
                {
                    model.CustomCols.FetchValues(ControllerContext.HttpContext, "CustomCols", ModelState);
                }
                licenseService.CreateOrUpdate(model);
                // Popup edits go to the PopupEmpty controller with the suggest identifiers, and
                // normal edits go to the license's general tab. Both redirects read model.Id after
                // CreateOrUpdate returns.
                if (model.IsPopup)
                {
                    return RedirectToAction("Index", "PopupEmpty", new
                    {
                        objId = model.Id,
                        suffix = "softwareLicensesHelper",
                        identifier = "softwarelicensesuggest"
                    });
                }

                return RedirectToAction("Index", "SoftwareLicense",
                    new { id = model.Id, tab = "general" });
            }
            catch (Mimerex.API.AM.Exceptions.LicenseException ex)
            {
                // LicenseUnauthorizedAccessException is shown as a missing Organization. Other
                // license exceptions show their own message at form level.
                if (ex is Mimerex.API.AM.Exceptions.LicenseUnauthorizedAccessException)
                {
                    ModelState.AddModelError("Organization", Localization.FillInThisField);
                }
                else
                {
                    ModelState.AddModelError(string.Empty, ex.Message);
                }
            }
        }

        // This point is reached after a validation failure or a license exception.
        // IsAlreadyAssigned is recomputed, and any assignment row makes it true.
        if (model.Id != null)
        {
            model.IsAlreadyAssigned = await licenseService.GetAssignmentRowsCountAsync(model.Id.Value) > 0;
            ViewBag.HelpUrl = Help.GetUrl("ui/software/software-licenses/software-license/edit");
        }
        else
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/software/software-licenses/new-license");
        }

        // ViewBag does not survive between requests, so the popup flag, help URL and navigation
        // are set again for the redisplayed page.
        ViewBag.isPopup = model.IsPopup;
        ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
        return View("~/Views/AM/SoftwareLicense/Edit.cshtml", model);
    }

    /// <summary>
    /// Renders the dialog for editing one product link. The model loads the link from licenseId and
    /// productId through the service.
    /// </summary>
    [HttpGet]
    public ActionResult EditProduct(int licenseId, int productId)
    {
        if (!License.CanUserManage(licenseId))
        {
            throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.CannotBeEdited));
        }

        ViewBag.HelpUrl = Help.GetUrl("ui/software/software-licenses/software-license/edit-product");
        return PartialView("~/Views/AM/SoftwareLicense/Detail/_EditProduct.cshtml",
            new SoftwareLicenseEditProductModel(licenseId, productId, licenseService));
    }

    [HttpPost]
    public ActionResult EditProduct(SoftwareLicenseEditProductModel model)
    {
        if (!License.CanUserManage(model.SoftwareLicenseId))
        {
            throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.CannotBeEdited));
        }

        // Notes follow the same 255-character limit as in AddProducts. A valid model is saved
        // through UpdateLicenseProduct.
        if (model.Notes?.Length > 255)
        {
            ModelState.AddModelError($"Notes", string.Format(Resources.Localization.StringMaxLength, "", 255));
        }

        if (ModelState.IsValid)
        {
            licenseService.UpdateLicenseProduct(model);
            return Json(1);
        }

        ViewBag.HelpUrl = Help.GetUrl("ui/software/software-licenses/software-license/edit-product");
        return PartialView("~/Views/AM/SoftwareLicense/Detail/_EditProduct.cshtml", model);
    }

    /// <summary>
    /// Builds the command bar for one detail tab. A failed read check returns a bare 403 status
    /// instead of throwing.
    /// </summary>
    [HttpGet]
    public ActionResult GetDetailCommands(int id, bool isNewPage, string tab = "general")
    {
        if (!License.CanUserRead(id))
        {
            return new StatusCodeResult((int)HttpStatusCode.Forbidden);
        }

        CommandsWrapper commandsWrapper;
        // CanModify comes from the manage check, so the commands offered depend on the user's edit
        // rights for this license.
        SoftwareLicensesHelper helperModel = new()
        {
            SoftwareLicenseId = id,
            IsNewPage = isNewPage,
            CanModify = License.CanUserManage(id)
        };

        // The tab name selects the command set. The assignment, products and relatedLicenses tabs
        // set Short. Any other value, including general or an unknown name, gets the detail
        // commands with SelectedCount 1.
        switch (tab)
        {
            case "assignment":
                helperModel.Short = true;
                commandsWrapper = commandsWrapperService.SetCommands(CommandsForPage.SoftwareLicensesDetailAssignment, helperModel);
                break;
            case "products":
                helperModel.Short = true;
                commandsWrapper = commandsWrapperService.SetCommands(CommandsForPage.SoftwareLicensesDetailProducts, helperModel);
                break;
            case "attachments":
                // The attachments tab uses its own helper, which also carries whether the user can
                // read any document folder.
                SoftwareLicensesDetailAttachmentsHelper attachmentsHelperModel = new(id, documentFolderService.CanUserReadAnyDocumentFolder())
                {
                    CanModify = helperModel.CanModify,
                    SelectedCount = 1
                };
                commandsWrapper = commandsWrapperService.SetCommands(CommandsForPage.SoftwareLicensesDetailAttachments, attachmentsHelperModel);
                break;
            case "relatedLicenses":
                helperModel.Short = true;
                commandsWrapper = commandsWrapperService.SetCommands(CommandsForPage.SoftwareLicensesRelatedLicenses, helperModel);
                break;
            default:
                helperModel.SelectedCount = 1;
                commandsWrapper = commandsWrapperService.SetCommands(CommandsForPage.SoftwareLicenseDetail, helperModel);
                break;
        }

        return PartialView("~/Views/Shared/Commands/_Commands.cshtml", commandsWrapper);
    }

    /// <summary>
    /// Returns the body of one detail tab.
    /// </summary>
    [HttpGet]
    public ActionResult GetDetailContent(int id, string tab = "general")
    {
        if (!License.CanUserRead(id))
        {
            // AJAX callers that are denied access get an inline message div with a normal
            // response. Other callers get a 403 whose message includes the id.
            if (IsAjaxRequest)
            {
                return Content(@"<div class=""detail-no-content"">" + Localization.AccessDeniedToViewDocument + "</div>");
            }
            else
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.AccessDeniedToNode, id));
            }
        }

        // LoadDetail prepares the tab's detail model, and its Path gives the partial view used to
        // render it.
        SoftwareLicenseDetailContentModel model = new(licenseService);
        model.LoadDetail(id, tab);
        return PartialView(model.TabDetail.Path, model.TabDetail);
    }

    /// <summary>
    /// Returns the detail header. Read denial yields a bare 403 status.
    /// </summary>
    [HttpGet]
    public ActionResult GetDetailHeader(int id, string tab = "general")
    {
        if (!License.CanUserRead(id))
        {
            return new StatusCodeResult((int)HttpStatusCode.Forbidden);
        }

        SoftwareLicenseHeaderDetailModel model = new(licenseService);
        model.LoadHeader(id, tab);
        return PartialView("~/Views/Shared/Detail/_DetailHeader.cshtml", model);
    }

    /// <summary>
    /// Returns the item counts shown on the detail tabs as a JSON object keyed by tab name.
    /// </summary>
    [HttpGet]
    public async Task<ActionResult> GetTabCountsAsync(int id, string? tab = null)
    {
        if (!License.CanUserRead(id))
        {
            return StatusCode(403);
        }

        Dictionary<string, int> counts = new();

        // A null tab fills all four keys, while a named tab fills only its own key. For example,
        // tab "products" returns one products entry, and an unknown tab returns an empty object.
        // The counts are awaited one after another.
        if (tab == null || tab == "assignment")
        {
            counts["assignment"] = await licenseService.GetAssignmentRowsCountAsync(id);
        }
        if (tab == null || tab == "products")
        {
            counts["products"] = await licenseService.GetProductsCountAsync(id);
        }
        if (tab == null || tab == "attachments")
        {
            counts["attachments"] = await licenseService.GetDocumentsCountAsync(id);
        }
        if (tab == null || tab == "relatedLicenses")
        {
            counts["relatedLicenses"] = await licenseService.GetRelatedLicensesCountAsync(id);
        }

        return Json(counts);
    }

    /// <summary>
    /// Renders the license detail page. With no id, the read check is skipped and the model is
    /// built with a null id. AJAX requests get only the partial shell.
    /// </summary>
    public ActionResult Index(int? id, string tab = "general")
    {
        if (id != null)
        {
            if (!License.CanUserRead(id.Value))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.AccessDeniedToNode, id));
            }
        }

        ViewBag.HelpUrl = Help.GetUrl("ui/software/software-licenses/software-license");
        SoftwareLicenseDetailModel model = new(id, tab);

        if (IsAjaxRequest)
        {
            return PartialView("~/Views/Shared/Detail/_Detail.cshtml", model);
        }

        return View("~/Views/Shared/Detail/Index.cshtml", model);
    }

    /// <summary>
    /// Unlinks documents from one license.
    /// </summary>
    public ActionResult RemoveDocument(int licenseId, IEnumerable<int> documentIds)
    {
        if (!License.CanUserManage(licenseId))
        {
            throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.CannotBeEdited));
        }

        // The single-item license list is built once and reused for every document. Distinct
        // removes repeated ids, so [3, 3, 5] causes two RemoveLicenseLinks calls.
        var licIds = new List<int> { licenseId };
        foreach (var id in documentIds.Distinct())
        {
            amDocumentService.RemoveLicenseLinks(id, licIds);
        }

        return Json(1);
    }

    /// <summary>
    /// Returns the service's answer for the activation key, given the license and optional
    /// assignment, as JSON.
    /// </summary>
    [HttpPost]
    public ActionResult IsActivationKeyAlreadyUsed(int licenseId, int? assignmentId, string activationKey)
    {
        return Json(licenseService.IsActivationKeyAlreadyUsed(licenseId, assignmentId, activationKey));
    }

    /// <summary>
    /// Passes all product ids to the service in a single call once the manage check passes.
    /// </summary>
    [HttpPost]
    public ActionResult RemoveProducts(int licenseId, IEnumerable<int> productIds)
    {
        if (!License.CanUserManage(licenseId))
        {
            throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.CannotBeEdited));
        }

        licenseService.RemoveProducts(licenseId, productIds);
        return Json(1);
    }

    /// <summary>
    /// Opens the relation dialog. The edited license's name, loaded through
    /// SoftwareLicenseModel.GetById, labels the dialog.
    /// </summary>
    [HttpGet]
    public ActionResult EditRelation(int licenseId, int? relationId)
    {
        if (!License.CanUserManage(licenseId))
        {
            throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.CannotBeEdited));
        }

        var editedLicenseModel = new SoftwareLicenseModel().GetById(licenseId, licenseService);
        EditLicRelationViewModel viewModel = new(licenseId, editedLicenseModel.LicenseName, licenseService);
        if (relationId != null)
        {
            // When a relationId is given, the view model is replaced by the one GetViewModel
            // returns for that relation.
            viewModel = viewModel.GetViewModel(licenseId, relationId); //relation
        }
        ViewBag.HelpUrl = Help.GetUrl("ui/software/software-licenses/software-license/edit-relation");
        return PartialView("~/Views/AM/SoftwareLicense/Detail/_EditLicenseRelation.cshtml", viewModel);
    }

    /// <summary>
    /// Creates or updates one relation between the license and a target license.
    /// </summary>
    [HttpPost]
    public ActionResult EditRelation(EditLicRelationViewModel viewModel)
    {
        var licenseId = viewModel.LicenseId;
        if (!License.CanUserManage(licenseId))
        {
            throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.CannotBeEdited));
        }

        // A RelationTypeId or TargetLicenseId of 0 means nothing was chosen, and it fails as an
        // empty field.
        if (viewModel.RelationTypeId == 0)
        {
            ModelState.AddModelError("RelationTypeId", Localization.FillInThisField);
        }

        if (viewModel.TargetLicenseId == 0)
        {
            ModelState.AddModelError("TargetLicenseId", Localization.FillInThisField);
        }

        if (ModelState.IsValid)
        {
            try
            {
                // A null RelationId creates a new relation, and any other value edits the existing
                // one. A LicenseRelationConditionViolatedException shows its message at form
                // level.
                if (viewModel.RelationId != null)
                {
                    licenseService.EditRelation(viewModel);
                }
                else
                {
                    licenseService.NewRelation(viewModel);
                }
                return Json(1);
            }
            catch (Mimerex.API.AM.Exceptions.LicenseRelationConditionViolatedException ex)
            {
                ModelState.AddModelError("", ex.Message);
            }
        }

        // The service is handed to the posted model before the dialog is rendered again.
        viewModel.SetSoftwareLicenseService(licenseService);

        ViewBag.HelpUrl = Help.GetUrl("ui/software/software-licenses/software-license/edit-relation");
        return PartialView("~/Views/AM/SoftwareLicense/Detail/_EditLicenseRelation.cshtml", viewModel);
    }

    /// <summary>
    /// Removes the listed relations from the license in one service call.
    /// </summary>
    [HttpPost]
    public ActionResult RemoveRelation(int licenseId, IEnumerable<int> relationIds)
    {
        if (!License.CanUserManage(licenseId))
        {
            throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.CannotBeEdited));
        }
        licenseService.RemoveRelation(licenseId, relationIds);
        return Json(1);
    }

    /// <summary>
    /// Autocomplete for licenses. Type "suggestion" searches by text, "value" resolves ids back to
    /// names, and any other type is answered with 400.
    /// </summary>
    [HttpPost]
    public JsonResult SuggestLicense(SuggestQueryModel model, int? excludeLicenseId = null)
    {
        if (model.Type == "suggestion")
        {
            var results = licenseService.SuggestLicense(model.Query);

            List<SuggestLicenseModel> result = new();
            // Take(50) runs before excludeLicenseId is filtered out. The list therefore holds at
            // most 50 rows, and one fewer when the excluded license is among the first 50.
            foreach (var r in results.Take(50))
            {
                if ((!excludeLicenseId.HasValue || (excludeLicenseId.Value != r.Id)))
                {
                    result.Add(
                    new SuggestLicenseModel(r.Id,
                        r.Name,
                        "certificate_20_regular",
                        r.PrimaryProduct,
                        r.Count,
                        r.AvailableLicenses,
                        r.ValidFrom,
                        inventoryNumber: r.InventoryNumber));
                }
            }
            return Json(result);
        }
        else if (model.Type == "value")
        {
            List<SuggestLicenseModel> result = new();
            if (!string.IsNullOrEmpty(model.Query))
            {
                // Query is split on the first element of Delimiter, which must therefore not be
                // empty. For example, "12;x;-3;7" split on ";" keeps 12 and 7 if readable, while
                // non-numbers, zero and negative ids are skipped.
                var objects = model.Query.Split(model.Delimiter[0]);
                foreach (var o in objects)
                {
                    if (int.TryParse(o, out var id) && (id > 0) && License.CanUserRead(id))
                    {
                        var item = License.GetById(id);
                        result.Add(new SuggestLicenseModel(id, item.txtLicName));
                    }
                }
            }
            return Json(result);
        }
        else
        {
            throw new CustomHttpException(HttpStatusCode.BadRequest, string.Format("Unrecognized ticket type {0}", model.Type));
        }
    }

    /// <summary>
    /// Autocomplete for organizations. The modify flag is passed to the suggestion search.
    /// </summary>
    [HttpPost]
    public JsonResult SuggestOrganization(SuggestQueryModel model, bool modify = false)
    {
        if (model.Type == "suggestion")
        {
            var results = objectsService.SuggestOrganizations(model.Query, modify);
            List<SuggestAccountModel> result = new();
            // The service rows are read as dynamic, and only the first 50 are mapped to Id and
            // Name.
            foreach (dynamic r in results.Take(50))
            {
                result.Add(
                    new SuggestAccountModel(r.Id,
                        r.Name));
            }
            return Json(result);
        }
        else if (model.Type == "value")
        {
            // Value mode resolves the posted organization ids into rows. Each piece of Query must
            // be an integer, because int.Parse is used here rather than TryParse.
            var ids = model.Query?.Split(model.Delimiter[0]);
            List<SuggestAccountModel> result = new();
            if (!string.IsNullOrEmpty(model.Query))
            {
                var service = new Service.AM.ObjectService();
                foreach (var id in ids)
                {
                    var o = int.Parse(id);
                    // When the user cannot manage in the organization and it is not in their
                    // allowed list, the first allowed organization takes its place. With allowed
                    // ids [8, 9], id 5 becomes 8. If there are no allowed organizations, the id is
                    // skipped.
                    if (!License.CanUserManageInOrganization(o))
                    {
                        var allowedIds = licenseService.GetOrganizationsUserHasRightsTo(false);
                        if (!allowedIds.Contains<int>(o))
                        {
                            if (!allowedIds.Any())
                            {
                                continue;
                            }
                            else
                            {
                                o = allowedIds.First();
                            }      
                        }
                    }
                    // Id 0 becomes the Unassigned row. Other ids are looked up as nodes, and ids
                    // with no node are left out.
                    if (o == 0)
                    {
                        result.Add(new SuggestAccountModel(0, Localization.Unassigned, false, SuggestionRowType.Result));
                    }
                    else
                    {
                        var node = service.GetByIdOrNotExists(o);
                        if (node != null)
                        {
                            result.Add(new SuggestAccountModel(node.intNodeId, node.txtName, false, SuggestionRowType.Result));
                        }
                    }
                }
            }
            return Json(result);
        }
        else
        {
            throw new CustomHttpException(HttpStatusCode.BadRequest, string.Format("Unrecognized ticket type {0}", model.Type));
        }
    }

    /// <summary>
    /// Autocomplete for licenses that fit a given product and object. userLicenseOnly is passed
    /// through to the service search.
    /// </summary>
    [HttpPost]
    public JsonResult SuggestLicenseForProduct(SuggestQueryModel model, int productId, int objectId, bool userLicenseOnly = false)
    {
        if (model.Type == "suggestion")
        {
            var results = licenseService.SuggestLicenseForProduct(model.Query, productId, objectId, userLicenseOnly);

            List<SuggestLicenseModel> result = new();
            foreach (var r in results.Take(50))
            {
                // Rows with an ItemId get a different icon and carry the ItemId to the client. The
                // list is capped at 50 rows.
                result.Add(
                    new SuggestLicenseModel(r.Id,
                        r.Name,
                        (r.ItemId != null) ? "button_20_regular" : "certificate_20_regular",
                        r.PrimaryProduct,
                        r.Count,
                        r.AvailableLicenses,
                        r.ValidFrom,
                        r.ItemId));
            }
            return Json(result);
        }
        else if (model.Type == "value")
        {
            // Value mode parses the ids the same way as SuggestLicense, but uses intLicHistId from
            // the loaded license as Id and always sets the certificate icon.
            List<SuggestLicenseModel> result = new();
            if (!string.IsNullOrEmpty(model.Query))
            {
                var objects = model.Query.Split(model.Delimiter[0]);
                foreach (var o in objects)
                {
                    if (int.TryParse(o, out var id) && (id > 0) && License.CanUserRead(id))
                    {
                        var item = License.GetById(id);
                        result.Add(new SuggestLicenseModel
                        {
                            Id = item.intLicHistId,
                            Name = item.txtLicName,
                            Icon = "certificate_20_regular"
                        });
                    }
                }
            }
            return Json(result);
        }
        else
        {
            throw new CustomHttpException(HttpStatusCode.BadRequest, string.Format("Unrecognized ticket type {0}", model.Type));
        }
    }
}
