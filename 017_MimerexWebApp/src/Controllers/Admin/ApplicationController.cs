/*
 * Manages custom applications: creating and editing their name and settings, switching them
 * between allowed and blocked, deleting them, and showing their details. Reads go through
 * IAppService and ApplicationMapper. Saves, allow/block and delete call the static Application
 * class directly. The POST Edit checks the name for length, emptiness and clashes with existing
 * apps. It then saves and redirects either to the PopupEmpty page or to the application's Index.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.Context;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using static Mimerex.WebApp.Infrastructure.CacheParams;
using Mimerex.WebApp.Mappers.Common;
using Mimerex.WebApp.Models.Admin.Applications;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.ViewModels.Admin.Applications;
using Mimerex.WebApp.ViewModels.Common;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using NLog;
using Mimerex.API.Internal;
using Mimerex.WebApp.Models;

namespace Mimerex.WebApp.Controllers.Admin
{
    [AccessAuthorize(Roles = "CustomApplicationsManager, Administrator")]
    public class ApplicationController : Infrastructure.Controller
    {
        private readonly IAppService appService;
        private readonly ICommandsWrapperService commandsWrapperService;

        public ApplicationController(
            IAppService appService,
            ICommandsWrapperService commandsWrapperService) : base("application", Models.AppIds.Admin)
        {
            this.commandsWrapperService = commandsWrapperService;
            this.appService = appService;
        }

        public ActionResult Edit(int? id)
        {
            // Without an id the view starts from a blank model for a new application; with one,
            // the model is filled from the stored app, and the help link differs between the two
            // cases.
            EditAppViewModel viewModel = new EditAppViewModel();

            if (id.HasValue)
            {
                viewModel = ApplicationMapper.ToEditAppViewModel(this.appService.GetById(id.Value));

                ViewBag.HelpUrl = Help.GetUrl("ui/administration/applications/app/edit");
            }
            else
            {
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/applications/new");
            }

            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);

            return View("~/Views/Admin/Application/Edit.cshtml", viewModel);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(EditAppViewModel model, bool isPopup)
        {
            // Names over 255 characters are rejected. The null-conditional leaves a null name to
            // the emptiness check below, which reports it as missing.
            if (model.Name?.Length > 255)
            {
                this.ModelState.AddModelError("Name", string.Format(Localization.StringMaxLength, string.Empty, 255));
            }

            if (string.IsNullOrEmpty(model.Name))
            {
                this.ModelState.AddModelError("Name", Localization.FillInThisField);
            }
            else if (Application.GetExistingApp(model.Id, model.UniqueId, model.Name)?.id != model.Id)
            {
                this.ModelState.AddModelError("Name", Localization.ApplicationNameAlreadyUsed);
            }

            // A failed post re-renders the full edit view, so the popup flag, the no-navigation
            // flag and the command bar are all set again for that render.
            if (!this.ModelState.IsValid)
            {
                ViewBag.isPopup = isPopup;
                ViewBag.NoNav = true;
                ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);

                return View("~/Views/Admin/Application/Edit.cshtml", model);
            }

            // editedApp is mapped from the posted model and handed to UpdateOrCreate; both
            // redirects below read its id after the save.
            App editedApp = ApplicationMapper.ToApp(model);
            Application.UpdateOrCreate(editedApp, false);

            if (isPopup)
            {
                // In popup mode the browser goes to the PopupEmpty page and receives the app's id
                // and the object name "editApplication".
                return RedirectToAction("Index", "PopupEmpty", new
                {
                    ObjectId = editedApp.id,
                    ObjectName = "editApplication"
                });
            }
            else
            {
                // This redirect uses editedApp.id, so a newly created app redirects with the id
                // assigned on save rather than the posted one.
                return RedirectToAction("Index", "Application", new { Id = editedApp.id });
            }
        }

        [HttpPost]
        public ActionResult AllowOrBlock(int id, bool allow)
        {
            // The allow or block flag is stored first; Compile runs only when the app is allowed,
            // and blocking only stores the flag. The response is 1 either way.
            Application.AllowOrBlock(id, allow);

            if (allow)
            {
                this.appService.Compile(id);
            }

            return Json(1);
        }

        [HttpPost]
        public ActionResult Delete(int id)
        {
            // Returns 1 once Delete returns; no result is checked here.
            Application.Delete(id);
            return Json(1);
        }

        public ActionResult Detail(int id)
        {
            var viewModel = GetDetailViewModel(id);
            return PartialView(@"~/Views/Admin/Application/_Detail.cshtml", viewModel);
        }

        public ActionResult Index(int id)
        {
            var viewModel = GetDetailViewModel(id);

            // The command bar for the index page is driven by the app's id and its enabled and
            // certified state, all taken from the detail view model.
            var helper = new ApplicationsHelper()
            {
                ApplicationId = viewModel.Id,
                IsEnabled = viewModel.IsEnabled,
                IsCertified = viewModel.IsCertified
            };

            this.ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.ApplicationIndex, helper);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/applications/app");
            return PartialView(@"~/Views/Admin/Application/Index.cshtml", viewModel);
        }

        private AppDetailViewModel GetDetailViewModel(int id)
        {
            // Shared by Detail and Index so both show the same data; the service maps the advanced
            // settings separately from the rest of the view model.
            AppModel app = this.appService.GetById(id);
            var viewModel = ApplicationMapper.ToAppDetailViewModel(app);
            viewModel.AdvancedSettings = this.appService.MapAdvancedSettings(app.AdvancedSettings);

            return viewModel;
        }
    }
}
