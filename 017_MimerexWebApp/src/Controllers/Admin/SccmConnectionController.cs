/*
 * Serves a form for creating or editing an SCCM connection, saves the posted form, and deletes a
 * comma-separated list of connections. The GET Edit starts with an empty view model, or loads one
 * by id, and picks a help link for either the create case or the edit case. The POST Edit requires
 * a non-blank connection string. If validation fails, it re-renders the same view with popup
 * flags; otherwise it saves and redirects to a popup page naming the table. Delete parses each id
 * and deletes it, turning any exception into a 403.
 */
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Admin.SettingsAM;
using Mimerex.WebApp.ViewModels.Admin.SettingsAM;
using Mimerex.WebApp.Resources;
using System;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.Common.Commands;

namespace Mimerex.WebApp.Controllers.Admin
{
    [AccessAuthorize(Roles = "Administrator,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandMEMC, HideInSaaS = true)]
    public class SccmConnectionController : Infrastructure.Controller
    {
        private readonly ICommandsWrapperService commandsWrapperService;
        /// <summary>
        /// Shared by Edit and Delete; ASP.NET Core builds a new controller per request, so this
        /// object lasts for one request.
        /// </summary>
        SccmConnectionModel sccmConnectionModel = new SccmConnectionModel();

        public SccmConnectionController(ICommandsWrapperService commandsWrapperService)
            : base("settingsAM", AppIds.Admin)
        {
            this.commandsWrapperService = commandsWrapperService;
        }

        public ActionResult Edit(int? id)
        {
            EditSccmConnectionViewModel model = new EditSccmConnectionViewModel();
            // A null id means create: the view model stays empty and the help link points to the
            // create page.
            if (id != null)
            {
                model = sccmConnectionModel.ToEditSccmConnectionViewModel(id.Value);
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/settings/ms-sccm-connections/edit");
            }
            else
            {
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/settings/ms-sccm-connections/create-connection");
            }
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);

            return View("~/Views/Admin/SettingsAM/SccmConnection/Edit.cshtml", model);
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Edit(EditSccmConnectionViewModel model, bool isPopup)
        {
            // Whitespace-only strings count as empty; the error is keyed to the ConnectionString
            // field so the view can show it beside that input.
            if (string.IsNullOrWhiteSpace(model.ConnectionString))
            {
                ModelState.AddModelError("ConnectionString", Localization.FillInThisField);
            }
            if (!ModelState.IsValid)
            {
                ViewBag.isPopup = isPopup;
                ViewBag.NoNav = true;
                ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
                // The posted Id chooses between the edit and create help pages, as in the GET
                // action.
                if (model.Id != null)
                {
                    ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/settings/ms-sccm-connections/edit");
                }
                else
                {
                    ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/settings/ms-sccm-connections/create-connection");
                }
                return View("~/Views/Admin/SettingsAM/SccmConnection/Edit.cshtml", model);
            }
            this.sccmConnectionModel.CreateOrUpdate(model);
            return this.RedirectToAction("Index", "PopupEmpty", new { id = model.Id, tableId = "sccmConnections" });
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Delete(string itemsId)
        {
            try
            {
                // For example, "3,,x,7" deletes 3 and 7; tokens that fail to parse are skipped
                // silently. A null itemsId throws here and ends up as a 403.
                foreach (var str in itemsId.Split(','))
                {
                    int id;
                    if (Int32.TryParse(str, out id))
                    {
                        // Ids deleted before an exception stay deleted, and the loop stops at the
                        // first exception.
                        this.sccmConnectionModel.Delete(id);
                    }
                }
            }
            catch (Exception e)
            {
                // The response body is the exception's message text.
                return this.StatusCode(403, e.Message);
            }

            return new EmptyResult();
        }
    }
}
