/*
 * Serves the asset-management screens that assign, move and release software licenses and add or
 * remove product installations on objects. Form actions build a view model and render a view; the
 * matching Post actions validate the input, then call the static License or Installation methods
 * once per id. After a successful post, the user is redirected either to a popup closer or to the
 * object's software tab. Id lists arrive either as strings converted with ToIntList or as integer
 * sequences. Each action requires the AM module and either the AssetAdministrator role or a
 * license permission role.
 */
using Mimerex.API.AM;
using Mimerex.API.AM.Exceptions;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.AM.Licenses;
using Mimerex.WebApp.Models.AM.Product;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.ViewModels;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Web;

namespace Mimerex.WebApp.Controllers.AM
{
    public partial class ObjectController : Mimerex.WebApp.Infrastructure.Controller
    {
        [OverrideAuthorization, AccessAuthorize(Roles = "AssetAdministrator,CanModifyLicenses", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public ActionResult AssignLicenseSelector(int productId, string computerIds, bool multipleSelection, bool userLicenseOnly = false)
        {
            // Returned as a partial view so the selector can be embedded in a page or dialog that
            // is already open.
            var viewModel = new LicenseSelectorViewModel(productId, computerIds, multipleSelection, userLicenseOnly);
            return PartialView("~/Views/AM/Object/_AssignLicenseSelector.cshtml", viewModel);
        }

        [OverrideAuthorization, AccessAuthorize(Roles = "AssetAdministrator,CanModifyLicenses", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public ActionResult MoveLicenses(int objectId, string licenseIds, bool perMachine)
        {
            // A selection must be all per-machine or all not per-machine, matching the perMachine
            // flag. A mixed or mismatched selection throws before any view is built.
            if (!softwareLicenseService.AreAllLicesesOfSpecificKind(licenseIds, perMachine))
                throw new InvalidOperationException();

            // Calling MoveLicense as a plain method reuses its view setup; its action attributes
            // are not evaluated again for this call.
            return MoveLicense(objectId, licenseIds, perMachine);
        }

        [HttpPost, OverrideAuthorization, AccessAuthorize(Roles = "AssetAdministrator,CanModifyLicenses", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public ActionResult MoveLicense(int objectId, string licenseIds, bool perMachine)
        {
            var viewModel = new MoveLicenseViewModel(objectId, licenseIds, perMachine);
            ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/software/move-license");
            return View("~/Views/AM/Object/Detail/MoveLicense.cshtml", viewModel);
        }

        [HttpPost, OverrideAuthorization, AccessAuthorize(Roles = "AssetAdministrator,CanModifyLicenses", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public ActionResult MoveLicensePost(MoveLicenseViewModel viewModel)
        {
            // Each target field is required only when its option is checked. Both options can be
            // checked at once, in which case both values are needed.
            if (viewModel.MoveToObject && viewModel.TargetObjectId == null)
            {
                this.ModelState.AddModelError("TargetObjectId", Localization.FillInThisField);
            }
            if (viewModel.MoveToCostCenter && string.IsNullOrEmpty(viewModel.CostCenter))
            {
                this.ModelState.AddModelError("CostCenter", Localization.FillInThisField);
            }
            // The popup and navigation flags are set again so that the invalid form is shown in
            // the same layout it was posted from.
            if (!this.ModelState.IsValid)
            {
                ViewBag.isPopup = viewModel.IsPopup;
                ViewBag.NoNav = true;
                ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.OnlySubmitOk);
                ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/software/move-license");
                return View("~/Views/AM/Object/Detail/MoveLicense.cshtml", viewModel);
            }
            
            var licenseIds = viewModel.LicenseIds.ToIntList();
            foreach (var licenseId in licenseIds)
            {
                try
                {
                    // An unchecked option passes null for that target, so Move receives only the
                    // destinations the user chose.
                    License.Move(licenseId, viewModel.MoveToObject ? viewModel.TargetObjectId : null, viewModel.MoveToCostCenter ? viewModel.CostCenter : null);
                } 
                catch (LicenseAlreadyAssignedException)
                {
                    //Skip this one, license already assign to the target object
                }                
            }

            // In a popup, PopupEmpty closes the dialog and triggers the objectSoftware callback so
            // the opener refreshes its list.
            return viewModel.IsPopup
                ? RedirectToAction("Index", "PopupEmpty", new { returnCallback = "objectSoftware", closeIt = true })
                : RedirectToAction("Index", "Object", new { id = viewModel.ObjectId, tab = "software" });
        }

        [HttpPost, OverrideAuthorization, AccessAuthorize(Roles = "AssetAdministrator,CanModifyLicenses", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public ActionResult UnassignLicense(IEnumerable<int> productIds, IEnumerable<int> licItemIds, int computerId)
        {
            // Releasing only happens when a positive computerId is given, but computerId is not
            // passed to Release. For example, licItemIds [5, 0] with computerId 3 calls Release(5)
            // only, recorded against the current person.
            if (licItemIds != null && licItemIds.Any() && computerId > 0)
            {
                foreach (var licItemId in licItemIds)
                {
                    if (licItemId > 0)
                    {
                        License.Release(licItemId, PersonPrincipal.CurrentPersonId);
                    }
                }
            }

            // For each positive product id, the product's sharing and its special installation are
            // both removed from this one computer.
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

            // Returns 1 no matter how many ids were processed, including when every list is empty
            // or null.
            return Json(1);
        }

        [HttpPost, OverrideAuthorization, AccessAuthorize(Roles = "AssetAdministrator,CanModifyLicenses", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public ActionResult AddInstallation(string objectIds, string productIds = null)
        {
            // When productIds is supplied, the product picker is preloaded with those products.
            var viewModel = new AddInstallationViewModel(objectsService, objectIds, productIds);
            if (!string.IsNullOrEmpty(productIds))
            {
                viewModel.InitialProducts = viewModel.GetProductListInitialValues().ToList();
            }
            ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/software/add-installation");
            return View("~/Views/AM/Object/AddInstallation.cshtml", viewModel);
        }

        [HttpPost, OverrideAuthorization, AccessAuthorize(Roles = "AssetAdministrator,CanModifyLicenses", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public ActionResult AddInstallationPost(AddInstallationViewModel viewModel)
        {
            // With no product chosen, the form is re-rendered with the error attached to the
            // ProductId key, and nothing is installed.
            if (string.IsNullOrEmpty(viewModel.ProductIds))
            {
                this.ModelState.AddModelError("ProductId", Localization.FillInThisField);
                ViewBag.isPopup = viewModel.IsPopup;
                ViewBag.NoNav = true;
                ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.OnlySubmitOk);
                ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/software/add-installation");
                return View("~/Views/AM/Object/AddInstallation.cshtml", viewModel);
            }

            // Every product is installed on every object. For example, 2 products and 3 objects
            // give 6 Install calls, each carrying the same note.
            var productIds = viewModel.ProductIds.ToIntList();
            var objectIds = viewModel.ObjectIdsString.ToIntList();
            foreach (var productId in productIds)
            {
                foreach (var objectId in objectIds)
                {
                    Installation.Install(productId, objectId, viewModel.Note);
                }
            }

            // Outside a popup, the redirect goes to the software tab of the first object in the
            // list.
            return viewModel.IsPopup
                ? RedirectToAction("Index", "PopupEmpty", new { returnCallback = "objectSoftware", closeIt = true })
                : RedirectToAction("Index", "Object", new { id = objectIds.First(), tab = "software" });
        }

        [HttpPost, OverrideAuthorization, AccessAuthorize(Roles = "AssetAdministrator,CanModifyLicenses", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public ActionResult RemoveInstallation(IEnumerable<int> installationIds)
        {
            // The whole id set is passed to a single Uninstall call rather than handled one by
            // one.
            Installation.Uninstall(installationIds);
            return Json(1);
        }

        [OverrideAuthorization, AccessAuthorize(Roles = "AssetAdministrator,CanReadLicenses", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        [HttpPost]
        public JsonResult SuggestGeneralPropertyValues(FormFieldSuggestQuery model)
        {
            // Needs only read rights, so users who cannot modify licenses can still get
            // suggestions.
            var result = softwareLicenseService.SuggestFormFieldValue(model.FormFieldType, model.Query, model.LicenseId);

            var data = new List<SuggestFormFieldModel>();
            // A null result yields an empty JSON array. Otherwise at most the first 50 rows are
            // returned, each reduced to its Name.
            if (result != null)
            foreach (var row in (result?.Take(50)))
            {
                data.Add(new SuggestFormFieldModel(row.Name));
            }
            return Json(data);
        }
    }
}
