/*
 * Serves the popup that covers software installed on one or more objects with licenses. The two
 * AssignLicense actions build the form. When product ids are given they use a per-product view
 * model; otherwise they use a model for picking licenses without a product. AssignLicensePost
 * reads each product's choice and applies it to every object: it assigns a license, shares another
 * object's license, or marks the installation as trial. AssignLicenseWithoutProductPost assigns
 * the chosen license items and whole licenses to every object. Both posts either return the form
 * with errors or redirect to a popup closer or to the object's software tab.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Hosting;
using Mimerex.API;
using Mimerex.API.AM;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.ViewModels;
using Mimerex.WebApp.Service.AM;
using Microsoft.AspNetCore.Http;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure.Attributes;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Resources;
using Mimerex.API.AM.Exceptions;

namespace Mimerex.WebApp.Controllers.AM
{
    public partial class ObjectController : Infrastructure.Controller
    {
        /// <summary>
        /// POST: /Object/AssignLicense - return default assign licence view
        /// </summary>
        [HttpPost]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "AssetAdministrator,CanModifyLicenses", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public ActionResult AssignLicense(string objectIds, string productIds = null)
        {
            // These ViewBag values render the page as a popup with no navigation and only the
            // submit/OK command; the post actions set the same values again before they redisplay
            // a form.
            ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.OnlySubmitOk, null);
            ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/software/assign-license");
            ViewBag.isPopup = true;
            ViewBag.NoNav = true;
            // A non-empty productIds selects the per-product form, and a null or empty one selects
            // the form without a product; objectIds goes through unparsed, so the view models
            // interpret it.
            if (!string.IsNullOrEmpty(productIds))
            {
                AssignLicenseSoftwareTabViewModel modelSoftwareTab = new AssignLicenseSoftwareTabViewModel( softwareLicenseService, objectsService, objectIds, productIds);
                return View("~/Views/AM/Object/AssignLicense.cshtml", modelSoftwareTab);
            }
            else
            {
                AssignLicenseWithoutProductViewModel modelWithoutSoftware = new AssignLicenseWithoutProductViewModel(objectsService, objectIds);
                return View("~/Views/AM/Object/AssignLicenseWithoutProduct.cshtml", modelWithoutSoftware);
            }
        }

        /// <summary>
        /// GET: /Object/AssignLicense - return default assign licence view
        /// </summary>
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "AssetAdministrator,CanModifyLicenses", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public ActionResult AssignLicense(int objectId, string productIds, CoverInstallationMode mode = CoverInstallationMode.Assign)
        {

            // This variant takes a single numeric object id and turns it into a string so it can
            // reuse the same view models as the multi-object POST.
            ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.OnlySubmitOk, null);
            ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/software/assign-license");
            ViewBag.isPopup = true;
            ViewBag.NoNav = true;
            if (!string.IsNullOrEmpty(productIds))
            {
                AssignLicenseSoftwareTabViewModel modelSoftwareTab = new AssignLicenseSoftwareTabViewModel(softwareLicenseService, objectsService, objectId.ToString(), productIds);
                // The requested mode is applied only to the first product, and First() needs the
                // model to hold at least one product.
                modelSoftwareTab.CoverProduct.First().Mode = mode;
                return View("~/Views/AM/Object/AssignLicense.cshtml", modelSoftwareTab);
            }
            else
            {
                AssignLicenseWithoutProductViewModel modelWithoutSoftware = new AssignLicenseWithoutProductViewModel(objectsService, objectId.ToString());
                return View("~/Views/AM/Object/AssignLicenseWithoutProduct.cshtml", modelWithoutSoftware);
            }
        }

        [HttpPost]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "AssetAdministrator,CanModifyLicenses", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public ActionResult AssignLicensePost(AssignLicenseSoftwareTabViewModel viewModel)
        {
            // The per-product choices come from the ProductsValue JSON string and replace whatever
            // CoverProduct held after binding; each entry carries its mode and the ids picked for
            // it.
            viewModel.CoverProduct = JsonConvert.DeserializeObject<List<CoverInstallationByLicenseViewModel>>(viewModel.ProductsValue);
            List<int> listObjectIds = viewModel.ObjectIds.ToIntList();
            foreach(CoverInstallationByLicenseViewModel coverProduct in viewModel.CoverProduct)
            {
                // The valid-until text is read with DateTime.Parse in the current culture, and
                // text it can't read throws; an empty string leaves SpecialProductValidUntil
                // unset.
                if (!String.IsNullOrEmpty(coverProduct.SpecialProductValidUntilString))
                {
                    coverProduct.SpecialProductValidUntil = new CustomDateTimeModel(DateTime.Parse(coverProduct.SpecialProductValidUntilString), true, true);
                }
                // Each product is applied to every object before ModelState is checked, so in a
                // multi-object submit every object gets the same choice.
                foreach (int objectId in listObjectIds)
                {
                    switch (coverProduct.Mode)
                    {
                        case CoverInstallationMode.Assign:
                            // A missing license choice is reported only when exactly one object
                            // and one product are submitted; in a bulk submit that product is
                            // skipped for the object without an error.
                            if (!coverProduct.AssignLicenseId.HasValue && !coverProduct.AssignLicenseItemId.HasValue)
                            {
                                //license was not chosen, show error
                                if (listObjectIds.Count == 1 && viewModel.CoverProduct.Count == 1)
                                {
                                    this.ModelState.AddModelError("coverage_PickerLicenseId", Localization.FillInThisField);
                                }
                            }
                            else
                            {
                                // cover license for object
                                tblLicHistItem licHistItem;
                                // When a license item id is given, that stored item is loaded and
                                // moved to this object. Otherwise a new item is built that takes
                                // one non-automatic license from the chosen license.
                                if (coverProduct.AssignLicenseItemId.HasValue)
                                {
                                    licHistItem = License.GetItemById(coverProduct.AssignLicenseItemId.Value);
                                }
                                else
                                {
                                    licHistItem = new tblLicHistItem();
                                    licHistItem.lintLicHistId = coverProduct.AssignLicenseId.Value;
                                    licHistItem.AutoAssigned = false;
                                    licHistItem.LicensesCount = 1;
                                }

                                // The target object is set after both branches, so a loaded item
                                // is re-pointed to each object in turn.
                                licHistItem.NodeId = objectId;
                                try
                                {
                                    // A relation violation is shown only in the single-object,
                                    // single-product case. Any other exception is ignored, and the
                                    // loop goes on to the next object.
                                    License.Assign(licHistItem);
                                }
                                catch (LicenseRelationConditionViolatedException relationBreachingException)
                                {
                                    if (listObjectIds.Count == 1 && viewModel.CoverProduct.Count == 1)
                                    {
                                        this.ModelState.AddModelError("coverage_PickerLicenseId", relationBreachingException.Message);
                                        // The message is also stored on the first product so the
                                        // redisplayed form can show it next to the license type.
                                        viewModel.CoverProduct.First().LicenseTypeError = relationBreachingException.Message;
                                    }
                                }
                                catch (Exception)
                                {

                                }
                            }
                            break;
                        case CoverInstallationMode.Share:
                            // Sharing needs a source object; as with Assign, its absence is
                            // reported only in the single-object, single-product case.
                            if (!coverProduct.ShareLicenseObjectId.HasValue)
                            {
                                if (listObjectIds.Count == 1 && viewModel.CoverProduct.Count == 1)
                                {
                                    this.ModelState.AddModelError("coverage_ShareLicenseObjectId", Localization.FillInThisField);
                                }
                            }
                            else
                            {
                                // The license that covers this product on the chosen source object
                                // is shared with the current object, together with the note.
                                License.Share(coverProduct.ProductId.Value, objectId, coverProduct.ShareLicenseObjectId.Value, coverProduct.ShareLicenseNote);
                            }
                            break;
                        case CoverInstallationMode.Trial:
                            // Trial mode marks the installation as special with its note and the
                            // valid-until date parsed above, or null when no date was given.
                            Installation.MarkAsSpecial(coverProduct.ProductId.Value, objectId, coverProduct.SpecialProductNote, coverProduct.SpecialProductValidUntil?.Value);
                            break;
                        default:
                            break;
                    }
                }

                // The check runs after each product. If it fails, the form returns and later
                // products are not processed, while writes already made for earlier products
                // remain.
                if (!ModelState.IsValid)
                {
                    // ViewBag doesn't carry over from the GET request, so the popup flags,
                    // commands and help link are set again; the popup flag now comes from the
                    // posted model.
                    ViewBag.isPopup = viewModel.IsPopup;
                    ViewBag.NoNav = true;
                    ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.OnlySubmitOk, null);
                    ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/software/assign-license");

                    return View("~/Views/AM/Object/AssignLicense.cshtml", viewModel);
                }
            }

            // A popup redirects to the empty popup page, which closes itself and raises the
            // objectSoftware reload event. Otherwise the browser goes to the software tab of the
            // first object, and First() needs at least one id.
            if(viewModel.IsPopup)
                return RedirectToAction("Index", "PopupEmpty", new { ReloadParentEvent = "objectSoftware", ClosePopup = true });
            else 
                return RedirectToAction("Index", "Object", new { id = listObjectIds.First(), tab = "software" });

        }

        [HttpPost]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "AssetAdministrator,CanModifyLicenses", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public ActionResult AssignLicenseWithoutProductPost(AssignLicenseWithoutProductViewModel viewModel)
        {
            // Selected license items and whole licenses are handled separately for each object,
            // both lists come from the posted strings, and an empty string means nothing of that
            // kind was picked.
            List<int> listObjectIds = viewModel.ObjectIds.ToIntList();
            foreach (int objectId in listObjectIds)
            {
                // cover license for object
                List<int> licenseItemIds = new List<int>();
                // The item id list is parsed again on every pass of the object loop, so each
                // object gets the same items.
                if (!String.IsNullOrEmpty(viewModel.AssignLicenseItemIds))
                    licenseItemIds = viewModel.AssignLicenseItemIds.ToIntList();
                foreach (int licHistId in licenseItemIds)
                {
                    tblLicHistItem licHistItem;
                    int? itemId = licHistId;
                    licHistItem = null;
                    if (itemId.HasValue)
                    {
                        // The stored item is loaded and its node is set to the current object
                        // before assigning, so with several objects the same item is reassigned to
                        // each one in turn.
                        licHistItem = License.GetItemById(itemId.Value);
                        licHistItem.NodeId = objectId;
                        try
                        {
                            License.Assign(licHistItem);
                        }
                        catch (LicenseRelationConditionViolatedException relationBreachingException) 
                        {
                            // Relation violations are reported only when a single object was
                            // submitted; other exceptions are ignored, and processing goes on with
                            // the next license item.
                            if (listObjectIds.Count == 1)
                                this.ModelState.AddModelError("LicenseId", relationBreachingException.Message);
                        }
                        catch (Exception)
                        {
                            
                        }
                    }
                }

                // Each chosen whole license produces a new item that takes one non-automatic
                // license for the current object.
                List<int> licenseIds = new List<int>();
                if (!String.IsNullOrEmpty(viewModel.AssignLicenseIds))
                    licenseIds = viewModel.AssignLicenseIds.ToIntList();
                foreach (int licHistId in licenseIds)
                {
                    int? licenseId = licHistId;
                    if (licenseId.HasValue)
                    {
                        tblLicHistItem licHistItem = new tblLicHistItem();
                        licHistItem.lintLicHistId = licenseId.Value; 
                        licHistItem.AutoAssigned = false;
                        licHistItem.LicensesCount = 1;
                        licHistItem.NodeId = objectId;
                        try
                        {
                            License.Assign(licHistItem);
                        }
                        catch (LicenseRelationConditionViolatedException relationBreachingException)
                        {
                            // As with items, a relation violation becomes a form error only for a
                            // single object.
                            if (listObjectIds.Count == 1)
                                this.ModelState.AddModelError("LicenseId", relationBreachingException.Message);
                        }
                        catch (Exception)
                        {

                        }
                    }
                }

                // ModelState is checked after each object, so objects handled earlier keep their
                // assignments when the form is returned.
                if (!ModelState.IsValid)
                {
                    ViewBag.isPopup = viewModel.IsPopup;
                    ViewBag.NoNav = true;
                    ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.OnlySubmitOk, null);
                    ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/software/assign-license");

                    return View("~/Views/AM/Object/AssignLicenseWithoutProduct.cshtml", viewModel);
                }
            }

            // The redirect is the same as after the per-product post: close the popup and reload
            // the software list, or open the first object's software tab.
            if (viewModel.IsPopup)
                return RedirectToAction("Index", "PopupEmpty", new { ReloadParentEvent = "objectSoftware", ClosePopup = true });
            else
                return RedirectToAction("Index", "Object", new { id = listObjectIds.First(), tab = "software" });

        }
    }
}
