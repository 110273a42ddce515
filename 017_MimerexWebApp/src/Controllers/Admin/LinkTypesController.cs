/*
 * Renders the link-types list page by setting its help link and the LinkTypesIndex command bar,
 * then returning the list view with a fresh LinkTypesViewModel.
 */
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.ViewModels.Admin;
using Controller = Mimerex.WebApp.Infrastructure.Controller;

namespace Mimerex.WebApp.Controllers.Admin
{
    [AccessAuthorize(Roles = "AssetRelationsManager, Administrator, AssetAdministrator, SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandConfigurationManagement)]
    public class LinkTypesController : Controller
    {
        private readonly ICommandsWrapperService commandsWrapperService;

        /// <summary>
        /// Passes the same "linkTypes" key and admin app id to the base controller as the single
        /// link-type controller.
        /// </summary>
        public LinkTypesController(ICommandsWrapperService commandsWrapperService)
            : base("linkTypes", AppIds.Admin)
        {
            this.commandsWrapperService = commandsWrapperService;
        }

        public ActionResult Index()
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/link-types");
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.LinkTypesIndex, null, null, null);

            // The view model is created with no arguments; the action puts no data into it.
            return View("~/Views/Admin/LinkTypes/Index.cshtml", new LinkTypesViewModel());
        }
    }
}
