/*
 * Serves the administration screens for software profiles: showing, creating, editing and deleting
 * a profile, managing its products and their presence values, linking subprofiles, and answering
 * the suggest widget. Page actions fill ViewBag with navigation commands and a help URL and then
 * render a view, while the AJAX-style POST actions change data through tSwProfile and answer
 * Json(1). Edit and RemoveProduct remove the cached item under ProfileExistsCacheId, the key that
 * the static SoftwareProfileExists reads through CacheUtil.
 */
using Mimerex.API.AM;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Controllers.Common;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Exceptions;
using Mimerex.WebApp.Models.SWProfiles;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.ViewModels;
using Dapper;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Mimerex.WebApp.Controllers.Admin
{
    /// <summary>
    /// Only the listed roles, with the AM module combination required, reach any action of this
    /// controller, including the static helper's callers through it.
    /// </summary>
    [AccessAuthorize(Roles = "Administrator,AssetAdministrator,SWProfilesManager,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
    public class SWProfileController : Infrastructure.Controller
    {
        /// <summary>
        /// Cache key shared by SoftwareProfileExists, which fills the item, and the Edit and
        /// RemoveProduct actions, which remove it after changing profile data.
        /// </summary>
        private const string ProfileExistsCacheId = "SoftwareProfileExists";
        private readonly ICommandsWrapperService commandsWrapperService;

        public SWProfileController(ICommandsWrapperService commandsWrapperService)
            : base("swProfiles", AppIds.Admin)
        {
            this.commandsWrapperService = commandsWrapperService;
        }

        /// <summary>
        /// Ids of zero or below render nothing rather than a view.
        /// </summary>
        public ActionResult Index(int id)
        {
            if (id > 0)
            {
                ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.SWProfileIndex, id);
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/software-profiles/detail");
                return View(SWProfileDetailModel.Get(id));
            }
            return new EmptyResult();
        }

        /// <summary>
        /// Same id guard as Index, but returns only the detail partial, without navigation or help
        /// URL.
        /// </summary>
        public ActionResult Detail(int id)
        {
            if (id > 0)
            {
                return PartialView("~/Views/SWProfile/_Detail.cshtml", SWProfileDetailModel.Get(id));
            }
            return new EmptyResult();
        }

        [HttpPost]
        public ActionResult Delete(string ids)
        {
            tSwProfile.Delete(ids);
            return this.RedirectToAction(actionName: nameof(SWProfilesController.Index), controllerName: nameof(SWProfilesController).RemoveSuffix());
        }

        public ActionResult ProfileUsed(int id)
        {
            return this.Json(tSwProfile.ProfileUsed(id));
        }

        /// <summary>
        /// A missing profile raises EntityNotFoundException instead of rendering an empty form.
        /// </summary>
        public ActionResult Edit(int id)
        {
            var model = SWProfileEditModel.Get(id);
            if (model == null)
                throw new EntityNotFoundException(id);
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/software-profiles/detail/edit");
            return View(model);
        }

        /// <summary>
        /// Create and edit both post here; an iSwProfileId of 0 marks a new profile and only
        /// changes which help URL the redisplayed form gets.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(SWProfileEditModel model, bool isPopup)
        {
            var modelIsValid = true;
            // The ?. makes a null name skip the length test, so null is reported only by the check
            // below and never twice.
            if (model.sSwProfile?.Length > 255)
            {
                ModelState.AddModelError("sSwProfile", string.Format(Resources.Localization.StringMaxLength, string.Empty, 255));
                modelIsValid = false;
            }
            if (model.sSwProfile == null)
            {
                ModelState.AddModelError("sSwProfile", Resources.Localization.FillInThisField);
                modelIsValid = false;
            }
            // The uniqueness lookup runs even when the earlier checks already failed, so all
            // applicable errors for sSwProfile appear together.
            if (tSwProfile.NameAlreadyTaken(model.iSwProfileId, model.sSwProfile))
            {
                ModelState.AddModelError("sSwProfile", Resources.Localization.SwProfileNameAlreadyTaken);
                modelIsValid = false;
            }
            // On any failure the Edit view is rendered explicitly by path, since Create also
            // reuses it, and isPopup is kept in ViewBag so the next post returns to the same mode.
            if (!modelIsValid)
            {
                ViewBag.isPopup = isPopup;
                ViewBag.NoNav = true;
                ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
                if (model.iSwProfileId == 0)
                {
                    ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/software-profiles/create-profile");
                }
                else
                {
                    ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/software-profiles/detail/edit");
                }
                return View("~/Views/SWProfile/Edit.cshtml", model);
            }
            // The cache item is removed only after CreateOrUpdate, so the next
            // SoftwareProfileExists call fetches again instead of reading the stored answer.
            tSwProfile.CreateOrUpdate(model);
            CacheUtil.RemoveItem(ProfileExistsCacheId);
            // In popup mode the result goes to PopupEmptyController with the type and
            // completionMode, otherwise to the profile's detail page, both using
            // model.iSwProfileId as it stands after CreateOrUpdate.
            if (isPopup)
                return this.RedirectToAction(actionName: nameof(PopupEmptyController.Index), controllerName: nameof(PopupEmptyController).RemoveSuffix(), routeValues: new
                {
                    id = model.iSwProfileId,
                    type = "swProfile",
                    completionMode = "softwareprofilesuggest"
                });
            return this.RedirectToAction(actionName: nameof(SWProfileController.Index), controllerName: nameof(SWProfileController).RemoveSuffix(), routeValues: new { id = model.iSwProfileId });
        }

        /// <summary>
        /// No own view: it renders Edit with a fresh model, and disableSubprofile is passed into
        /// that model's constructor.
        /// </summary>
        public ActionResult Create(bool disableSubprofile = false)
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/software-profiles/create-profile");
            var model = new SWProfileEditModel(disableSubprofile);
            return View(@"Edit", model);
        }

        public ActionResult Products(int id)
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.ProductsIndex);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/software-profiles/detail/products");
            return View(new SWProfileProductsModel(id));
        }

        [HttpPost]
        public ActionResult RemoveProduct(int profileId, string ids)
        {
            // An empty ids string skips the database and cache work, yet the client still gets 1.
            if (!string.IsNullOrEmpty(ids))
            {
                tSwProfile.RemoveProduct(profileId, ids);
                CacheUtil.RemoveItem(ProfileExistsCacheId);
            }
            return Json(1);
        }

        [HttpPost]
        public ActionResult ChangeProductPresence(int profileId, string ids, int presence)
        {
            // Unlike RemoveProduct, changing presence leaves the cached item in place.
            if (!string.IsNullOrEmpty(ids))
            {
                tSwProfile.ChangeProductPresence(profileId, ids, presence);
            }
            return Json(1);
        }

        public ActionResult AddProduct(int id)
        {
            var model = new AddProductModel(id);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/software-profiles/detail/products/products-products");
            return PartialView("~/Views/SWProfile/_AddProduct.cshtml", model);
        }

        /// <summary>
        /// Products that were already in the profile get their presence changed, new ones are added
        /// with the chosen presence, and old ones missing from ProductIds are left untouched; ids
        /// match by exact string.
        /// </summary>
        [HttpPost]
        public ActionResult AddProduct(AddProductModel model)
        {
            if (!string.IsNullOrEmpty(model.ProductIds))
            {
                var newProducts = new List<string>(model.ProductIds.Split(','));
                if (string.IsNullOrEmpty(model.OldProductIds))
                {
                    foreach (var product in newProducts)
                    {
                        tSwProfile.AddProduct(model.liSwProfileId, product, model.liSwPresenceId);
                    }
                }
                else
                {
                    // Example: OldProductIds "1,2" and ProductIds "2,3" give productsToChange
                    // ["2"] and productsToAdd ["3"], while product 1 is not touched.
                    var oldProducts = new List<string>(model.OldProductIds.Split(','));
                    var productsToChange = newProducts.Where(x1 => oldProducts.Any(x2 => x2 == x1)).ToList();
                    if (productsToChange.Any())
                    {
                        foreach (var product in productsToChange)
                        {
                            tSwProfile.ChangeProductPresence(model.liSwProfileId, product, model.liSwPresenceId);
                        }
                    }
                    var productsToAdd = newProducts.Where(x1 => !oldProducts.Any(x2 => x2 == x1)).ToList();
                    if (productsToAdd.Any())
                    {
                        foreach (var product in productsToAdd)
                        {
                            tSwProfile.AddProduct(model.liSwProfileId, product, model.liSwPresenceId);
                        }
                    }
                }
            }
            return Json(1);
        }

        public ActionResult Subprofiles(int id)
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/software-profiles/detail/products/products-subprofiles");
            return PartialView("~/Views/SWProfile/_Subprofiles.cshtml", SubprofilesModel.Get(id));
        }

        /// <summary>
        /// Reconciles the subprofile list in one of three ways: all old relations deleted when the
        /// new list is empty, all new ones added when there were none, or a difference of both;
        /// when both are empty nothing happens.
        /// </summary>
        [HttpPost]
        public ActionResult Subprofiles(SubprofilesModel model)
        {
            if (!string.IsNullOrEmpty(model.OldSubprofilesIds) && string.IsNullOrEmpty(model.SubprofilesIds))
            {
                tSwProfile.DeleteProfileRelations(model.liSwProfileId, model.OldSubprofilesIds);
            }
            else if (string.IsNullOrEmpty(model.OldSubprofilesIds) && !string.IsNullOrEmpty(model.SubprofilesIds))
            {
                tSwProfile.AddProfileRelations(model.liSwProfileId, model.SubprofilesIds);
            }
            else if (!string.IsNullOrEmpty(model.OldSubprofilesIds) && !string.IsNullOrEmpty(model.SubprofilesIds))
            {
                // Example: old "1,2,3" and new "2,4" give deleteIds "1,3" and addIds "4"; Except
                // also drops duplicate ids, and an empty difference skips its call.
                var oldIds = new List<string>(model.OldSubprofilesIds.Split(','));
                var newIds = new List<string>(model.SubprofilesIds.Split(','));
                var deleteIds = string.Join(",", oldIds.Except(newIds));
                if (!string.IsNullOrEmpty(deleteIds))
                {
                    tSwProfile.DeleteProfileRelations(model.liSwProfileId, deleteIds);
                }
                var addIds = string.Join(",", newIds.Except(oldIds));
                if (!string.IsNullOrEmpty(addIds))
                {
                    tSwProfile.AddProfileRelations(model.liSwProfileId, addIds);
                }
            }
            return Json(1);
        }

        [HttpPost]
        public JsonResult Suggest(SuggestQueryModel model)
        {
            //odovzdaju sa objekty kde value je id, zobrazujem meno
            if (model.Type == "suggestion")
            {
                // "suggestion" searches by the typed text and returns id, fixed icon, name and
                // description for each match.
                var softwareProfileService = new SoftwareProfileService();
                var products = softwareProfileService.GetSuggestion(model.Query);
                var viewModel = new List<SoftwareProfileSuggestViewModel>();
                foreach (var profile in products)
                {
                    viewModel.Add(new SoftwareProfileSuggestViewModel
                    {
                        Id = profile.iSwProfileId,
                        Icon = "preview_link_20_regular",
                        Name = profile.sSwProfile,
                        Description = profile.mDescription
                    });
                }
                return Json(viewModel);
            }
            else if (model.Type == "value")
            {
                // "value" turns the selected ids back into display entries; only the first
                // character of Delimiter splits the query, and each piece goes through int.Parse,
                // so a non-numeric piece throws.
                var selectedValues = model.Query?.Split(model.Delimiter[0]);
                var viewModel = new List<SoftwareProfileSuggestViewModel>();
                if (!string.IsNullOrEmpty(model.Query))
                {
                    // The split runs before the empty check, but a null or empty Query never
                    // reaches this loop, so a null array is never iterated.
                    foreach (var selectedValue in selectedValues)
                    {
                        var profile = SoftwareProfile.GetById(int.Parse(selectedValue));
                        // Ids with no profile are skipped, so the answer can be shorter than the
                        // selection.
                        if (profile != null)
                        {
                            viewModel.Add(new SoftwareProfileSuggestViewModel
                            {
                                Id = profile.iSwProfileId,
                                Icon = "preview_link_20_regular",
                                Name = profile.sSwProfile,
                                Description = profile.mDescription
                            });
                        }
                    }
                }
                return Json(viewModel);
            }
            else
                throw new CustomHttpException(HttpStatusCode.BadRequest,
                    $"Unrecognized request type {model.Type}");

        }

        /// <summary>
        /// Reports whether any software profile row exists, answered from the cache while a stored
        /// value lives and otherwise from the database.
        /// </summary>
        public static bool SoftwareProfileExists()
        {
            bool SoftwareProfileExistsDbFetch(int PersonId)
            {
                using (ScopeInfo scope = ConnectionScope.Get())
                {
                    // The query yields 1 when a row exists and no row otherwise, which
                    // QueryFirstOrDefault returns as null and ?? turns into false.
                    return scope.Connection.QueryFirstOrDefault<bool?>("select top 1 1 from tSwProfile", transaction: scope.Transaction) ?? false;
                }
            }
            // The current person's id and the local fetch function go to CacheUtil with a
            // four-hour lifetime; the fetch runs only when no cached value is available.
            return CacheUtil.GetOrCreateCachedDictionaryItem(ProfileExistsCacheId, PersonPrincipal.CurrentPersonId, SoftwareProfileExistsDbFetch, System.TimeSpan.FromHours(4));
        }
    }
}
