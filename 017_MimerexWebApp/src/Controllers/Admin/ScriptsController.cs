/*
 * Shows one application's scripts page: it loads the application by id through IAppService, wraps
 * it in a ScriptsViewModel and renders the index view with a help link and ScriptsIndex
 * navigation.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Admin.Applications;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.ViewModels.Admin;
using Microsoft.AspNetCore.Mvc;

namespace Mimerex.WebApp.Controllers.Admin {

    /// <summary>
    /// Only the two listed roles reach this page.
    /// </summary>
    [AccessAuthorize(Roles = "CustomApplicationsManager, Administrator")]
    public class ScriptsController : Infrastructure.Controller {
        private readonly IAppService appService;
        private readonly ICommandsWrapperService commandsWrapperService;

        public ScriptsController(IAppService appService, ICommandsWrapperService commandsWrapperService) : base("scripts", AppIds.Admin) {
            this.commandsWrapperService = commandsWrapperService;
            this.appService = appService;
        }

        public ActionResult Index(int id) {
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/applications/app/scripts");

            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.ScriptsIndex, null, null, null);

            // The route id here is the application id, not a script id.
            AppModel app = this.appService.GetById(id);
            ScriptsViewModel viewModel = new ScriptsViewModel(app);

            return View("~/Views/Admin/Scripts/Index.cshtml", viewModel);
        }
    }
}
