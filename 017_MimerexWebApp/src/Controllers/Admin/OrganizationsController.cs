/*
 * Shows the admin list of organizations: Index builds the OrganizationsIndex navigation commands,
 * sets the help link and renders a new OrganizationsModel.
 */
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Organizations;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;

namespace Mimerex.WebApp.Controllers.Admin
{
    [AccessAuthorize(Roles = "Administrator, SettingsManager, ContactManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
    public class OrganizationsController : Infrastructure.Controller
    {
        private readonly ICommandsWrapperService commandsWrapperService;

        /// <summary>
        /// Uses the same "organizations" key and Admin app id as the single-organization
        /// controller.
        /// </summary>
        public OrganizationsController(ICommandsWrapperService commandsWrapperService) : base("organizations", AppIds.Admin)
        {
            this.commandsWrapperService = commandsWrapperService;
        }

        /// <summary>
        /// The optional id defaults to 0 and goes only to the navigation command set, not to the
        /// list model.
        /// </summary>
        public ActionResult Index(int id = 0)
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OrganizationsIndex, id);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/organization");

            return View(new OrganizationsModel());
        }
    }
}
