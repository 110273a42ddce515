/*
 * Serves the single link-type form and its delete action. GET Edit prepares an empty or loaded
 * view model with a help link and an OK-only command bar. POST Edit validates the names,
 * normalizes the health flag, saves through the model and redirects. Delete removes a type and
 * reports the outcome as a JSON boolean. Both write paths clear the relation-type cache after the
 * store call, so later relation lookups see the change.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Admin.LinkTypes;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.ViewModels.Admin;
using Mimerex.WebApp.Resources;
using Controller = Mimerex.WebApp.Infrastructure.Controller;

namespace Mimerex.WebApp.Controllers.Admin
{
    [AccessAuthorize(Roles = "AssetRelationsManager, Administrator, AssetAdministrator, SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandConfigurationManagement)]
    public class LinkTypeController : Controller
    {
        /// <summary>
        /// Created in the constructor, so each controller instance loads, saves and deletes through
        /// its own model object.
        /// </summary>
        private LinkTypesModel linkTypesModel;
        private readonly ICommandsWrapperService commandsWrapperService;

        public LinkTypeController(ICommandsWrapperService commandsWrapperService)
            : base("linkTypes", AppIds.Admin)
        {
            this.commandsWrapperService = commandsWrapperService;
            linkTypesModel = new LinkTypesModel();
        }

        public ActionResult Edit(int? id)
        {
            EditLinkTypeViewModel model = new EditLinkTypeViewModel();

            if (id.HasValue)
            {
                model = linkTypesModel.ToEditLinkTypeViewModel(id.Value);
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/link-types/edit");
            }
            else
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/link-types/new");

            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk, null, null, null);

            return View("~/Views/Admin/LinkType/Edit.cshtml", model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(EditLinkTypeViewModel model, bool isPopup)
        {
            // One 32-character limit covers both BeginName and EndName.
            const int maxBeginNameLength = 32;

            // A 33-character BeginName fails the second test and gets the StringMaxLength message
            // built from the BeginName label and 32.
            if (string.IsNullOrEmpty(model.BeginName))
                ModelState.AddModelError("BeginName", Localization.FillInThisField);
            else if (model.BeginName.Length > maxBeginNameLength)
                ModelState.AddModelError("BeginName", string.Format(Localization.StringMaxLength, Localization.BeginName, maxBeginNameLength));

            // EndName is checked only for directional types; for a non-directional type any
            // EndName passes.
            if (model.Directional && string.IsNullOrEmpty(model.EndName))
                ModelState.AddModelError("EndName", Localization.FillInThisField);
            else if (model.Directional && model.EndName.Length > maxBeginNameLength)
                ModelState.AddModelError("EndName", string.Format(Localization.StringMaxLength, Localization.EndName, maxBeginNameLength));

            // On any error the form is redisplayed rather than redirected, so the help link, popup
            // flags and commands must be set again, choosing edit or new help by whether an Id is
            // present.
            if (!ModelState.IsValid)
            {
                if (model.Id.HasValue)
                    ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/link-types/edit");
                else
                    ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/link-types/new");

                ViewBag.isPopup = isPopup;
                ViewBag.NoNav = true;
                ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk, null, null, null);

                return View("~/Views/Admin/LinkType/Edit.cshtml", model);
            }

            // The health flag survives only for directional types with SD activated; a directional
            // type with SD off is saved with AffectsNodeHealth false.
            if (!model.Directional || !ActivationHelper.IsSdActivated)
                model.AffectsNodeHealth = false;

            linkTypesModel.CreateOrUpdate(model);
            ObjectRelationService.InvalidateRelationTypesCache();

            // Success leaves the form and ends on the empty popup page.
            return RedirectToAction("Index", "PopupEmpty");
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(int id)
        {
            // Any exception from the delete or the cache reset becomes false, so the client only
            // learns success or failure.
            try
            {
                linkTypesModel.Delete(id);
                ObjectRelationService.InvalidateRelationTypesCache();
                return Json(true);
            }
            catch (Exception)
            {
                return Json(false);
            }
        }
    }
}
