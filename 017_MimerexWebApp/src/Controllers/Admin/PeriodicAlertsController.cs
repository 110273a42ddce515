/*
 * Renders the administrator list page of periodic alerts with a new PeriodicAlertsModel, the
 * list's navigation commands and its help link. It uses the same "periodicAlerts" key and access
 * rule as PeriodicAlertController, which serves the single-alert pages.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Microsoft.AspNetCore.Mvc;
using MimerexController = Mimerex.WebApp.Infrastructure.Controller;

namespace Mimerex.WebApp.Controllers.Admin
{
    [AccessAuthorize(Roles = "Administrator", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
    public class PeriodicAlertsController : MimerexController
    {
        private readonly ICommandsWrapperService commandsWrapperService;

        public PeriodicAlertsController(ICommandsWrapperService commandsWrapperService)
            : base("periodicAlerts", AppIds.Admin)
        {
            this.commandsWrapperService = commandsWrapperService;
        }


        /// <summary>
        /// id is 0 when the request has none. It goes to the navigation commands with false, while
        /// the single-alert page passes its positive id with true.
        /// </summary>
        public ActionResult Index(int id = 0)
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(Models.Commands.CommandsForPage.PeriodicAlertsIndex, id, false);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/periodic-alerts");

            return View(new Models.PeriodicAlertsModel());
        }
    }
}
