/*
 * Handles licenses and software installations on asset-management objects. Moving licenses is a
 * three-step flow: MoveLicenses checks that every selected license matches the per-machine flag,
 * MoveLicense renders the form, and MoveLicensePost validates it and moves each license. Adding
 * installations follows the same render-then-post pattern, creating one installation for each
 * product and object pair. The release, uninstall and suggestion actions are posted by the page
 * and answer with JSON. All actions need the AM module and AssetAdministrator or
 * CanModifyLicenses, except the suggestion action, which also accepts CanReadLicenses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.AM;
using Mimerex.API.AM.Exceptions;
using Mimerex.API.Common.Data.Collections;
using Mimerex.API.Common.Model.Exceptions;
using Mimerex.API.Common.Model.AM;
using Mimerex.API.AM.Object;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.UI;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Common.FormResult;
using Mimerex.WebApp.Models.Common.NotificationResult;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.CMDB.Interfaces;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.ViewModels;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Service.AM;
using Http = Microsoft.AspNetCore.Http;
using Mimerex.WebApp.Models.AM.Product;
using Mimerex.WebApp.Models.AM.Licenses;

namespace Mimerex.WebApp.Controllers.AM.Object
{
    public partial class ObjectController : Infrastructure.Controller
    {
        /// <summary>
        /// Only builds the view model and returns the selector partial; computerIds is passed on as
        /// the raw string without parsing here.
        /// </summary>
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "AssetAdministrator,CanModifyLicenses", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public ActionResult AssignLicenseSelector(int productId, string computerIds, bool multipleSelection, bool userLicenseOnly = false)
        {
            var viewModel = new LicenseSelectorViewModel(productId, computerIds, multipleSelection, userLicenseOnly);
            return PartialView("~/Views/AM/Object/_AssignLicenseSelector.cshtml", viewModel);
        }

        [OverrideAuthorization]
        [AccessAuthorize(Roles = "AssetAdministrator,CanModifyLicenses", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public ActionResult MoveLicenses(int objectId, string licenseIds, bool perMachine)
        {
            // A batch that mixes license kinds is refused with an exception, so the move form is
            // only reached when every license has the requested per-machine kind.
            if (!softwareLicenseService.AreAllLicesesOfSpecificKind(licenseIds, perMachine))
            {
                throw new InvalidOperationException();
            }

            // MoveLicense is called directly instead of redirecting, so the form is rendered
            // within this same request.
            return MoveLicense(objectId, licenseIds, perMachine);
        }

        [HttpPost]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "AssetAdministrator,CanModifyLicenses", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public ActionResult MoveLicense(int objectId, string licenseIds, bool perMachine)
        {
            var viewModel = new MoveLicenseViewModel(objectId, licenseIds, perMachine);

            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/software/move-license");
            return View("~/Views/AM/Object/Detail/MoveLicense.cshtml", viewModel);
        }

        [HttpPost]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "AssetAdministrator,CanModifyLicenses", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public ActionResult MoveLicensePost(MoveLicenseViewModel viewModel)
        {
            // Each enabled target must have a value. Both targets may be chosen together. If
            // neither checkbox is set, validation passes and Move is called with both targets
            // null.
            if (viewModel.MoveToObject)
            {
                if (!viewModel.TargetObjectId.HasValue)
                {
                    ModelState.AddModelError("TargetObjectId", Localization.FillInThisField);
                }
            }

            if (viewModel.MoveToCostCenter && string.IsNullOrEmpty(viewModel.CostCenter))
            {
                ModelState.AddModelError("CostCenter", Localization.FillInThisField);
            }

            // The invalid form is shown again with the popup flag and no navigation. The first
            // render in MoveLicense does not set these ViewBag values.
            if (!ModelState.IsValid)
            {
                ViewBag.isPopup = viewModel.IsPopup;
                ViewBag.NoNav = true;
                ViewBag.Navigation = commandsWrapperService.SetCommands(Models.Commands.CommandsForPage.OnlySubmitOk);
                ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/software/move-license");
                return View("~/Views/AM/Object/Detail/MoveLicense.cshtml", viewModel);
            }

            // LicenseIds is the same id string the form was opened with, now converted to
            // integers.
            var licIds = viewModel.LicenseIds.ToIntList();
            foreach (var licenseId in licIds)
            {
                // A license that is already assigned is skipped so the rest of the batch still
                // moves. Any other exception stops the loop and leaves the earlier moves in place.
                try
                {
                    // A target is sent only when its checkbox is set. For example, if MoveToObject
                    // is false and TargetObjectId is 12, null is passed for the object.
                    Mimerex.API.AM.License.Move(licenseId, viewModel.MoveToObject ? viewModel.TargetObjectId : null, viewModel.MoveToCostCenter ? viewModel.CostCenter : null);
                }
                catch (LicenseAlreadyAssignedException)
                {
                    // nic - klienta nelze psát v loopu
                }
            }

            // A popup closes through PopupEmpty and refreshes the object's software list.
            // Otherwise the browser goes back to the object's software tab.
            if (viewModel.IsPopup)
                return RedirectToAction("Index", "PopupEmpty", new { Command = "objectSoftware", Refresh = true });
            return RedirectToAction("Index", "Object", new { Id = viewModel.ObjectId, Tab = "software" });
        }

        [HttpPost]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "AssetAdministrator,CanModifyLicenses", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public ActionResult UnassignLicense(IEnumerable<int> productIds, IEnumerable<int> licItemIds, int computerId)
        {
            #region unassign non-per-machine licenses
            // License items are only released when a positive computerId is given, although
            // Release itself is only passed the item id and the current person's id. Ids of zero
            // or below are skipped.
            if (licItemIds != null && licItemIds.Any() && computerId > 0)
            {
                //means that there is at least one license
                foreach (var licItemId in licItemIds)
                {
                    if (licItemId > 0) License.Release(licItemId, PersonPrincipal.CurrentPersonId);
                }
            }
            #endregion unassign non-per-machine licenses

            #region unassign perMachine licenses
            // For each positive product id, the per-machine sharing is removed first and then the
            // special installation for the same product and computer.
            if (productIds != null && productIds.Any() && computerId > 0)
            {
                foreach (var productId in productIds)
                {
                    if (productId > 0)
                    {
                        License.RemoveSharing(productId, computerId);

                        Installation.RemoveSpecial(productId, computerId);
                    }
                }
            }
            #endregion unassign perMachine licenses

            // Returns 1 in every case, including when both lists are null or empty and nothing was
            // changed.
            return Json(1);
        }

        [HttpPost]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "AssetAdministrator,CanModifyLicenses", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public ActionResult AddInstallation(string objectIds, string productIds = null)
        {
            // Preselected products are filled in only when product ids were supplied. Otherwise
            // the form starts with no products.
            var viewModel = new AddInstallationViewModel(objectsService, objectIds, productIds);
            if (!string.IsNullOrEmpty(productIds))
                viewModel.InitialProducts = viewModel.GetProductListInitialValues().ToList();

            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/software/add-installation");
            return View("~/Views/AM/Object/AddInstallation.cshtml", viewModel);
        }

        [HttpPost]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "AssetAdministrator,CanModifyLicenses", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public ActionResult AddInstallationPost(AddInstallationViewModel viewModel)
        {
            // Only the product selection is checked. On failure the form is rendered again with
            // the same popup and help settings used by the first render.
            if (string.IsNullOrEmpty(viewModel.ProductIds))
            {
                ModelState.AddModelError("ProductId", Localization.FillInThisField);

                ViewBag.isPopup = viewModel.IsPopup;
                ViewBag.NoNav = true;
                ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
                ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/software/add-installation");
                return View("~/Views/AM/Object/AddInstallation.cshtml", viewModel);
            }
            
            List<int> productIds = viewModel.ProductIds.ToIntList();
            List<int> objectIds = viewModel.ObjectIdsString.ToIntList();

            // One Install call is made for every product and object pair, each with the same note.
            // For example, 2 products and 3 objects give 6 installations.
            foreach(var productId in productIds)
            {
                foreach (var objectId in objectIds)
                {
                    Installation.Install(productId, objectId, viewModel.Note);
                }
            }

            if (viewModel.IsPopup)
            {
                return RedirectToAction("Index", "PopupEmpty", new { Command = "objectSoftware", Refresh = true });
            }

            // After a non-popup submit, only the first object in the list is shown.
            return RedirectToAction("Index", "Object", new { Id = objectIds.First(), Tab = "software" });
        }

        [HttpPost]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "AssetAdministrator,CanModifyLicenses", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public ActionResult RemoveInstallation(IEnumerable<int> installationIds)
        {
            // The whole id collection is passed in a single call, and 1 is returned whatever it
            // contains.
            Installation.Uninstall(installationIds);
            return Json(1);
        }

        [OverrideAuthorization]
        [AccessAuthorize(Roles = "AssetAdministrator,CanReadLicenses", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        [HttpPost]
        public JsonResult SuggestGeneralPropertyValues(FormFieldSuggestQuery model)
        {
            // The field type, the typed query and the license id are passed to the service, which
            // chooses the matching values.
            IEnumerable<object> formFieldValues = softwareLicenseService.SuggestFormFieldValue(model.FormFieldType, model.Query, model.LicenseId);

            List<SuggestFormFieldModel> suggestAsJsonModel = new List<SuggestFormFieldModel>();

            // A null result gives an empty JSON list. Otherwise at most 50 values are returned,
            // and each one's Name is read at run time through dynamic binding.
            if (formFieldValues != null)
            foreach (dynamic formFieldValue in formFieldValues.Take(50))
                suggestAsJsonModel.Add(new SuggestFormFieldModel(formFieldValue.Name));

            return Json(suggestAsJsonModel);
        }
    }
}
