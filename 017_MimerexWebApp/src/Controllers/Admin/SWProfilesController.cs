/*
 * Serves the software profiles administration page: the injected command service builds the page's
 * navigation commands in Index, which also sets a help link and renders the view with a new, empty
 * model.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.SWProfiles;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Microsoft.AspNetCore.Mvc;
using System;

namespace Mimerex.WebApp.Controllers.Admin
{
	[AccessAuthorize(Roles = "Administrator,AssetAdministrator,SWProfilesManager,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandSoftwareAssetManagement)]
	public class SWProfilesController : Infrastructure.Controller
	{
		public SWProfilesController(ICommandsWrapperService commandsWrapperService) : base("swProfiles", AppIds.Admin)
		{
			this.commandsWrapperService = commandsWrapperService;
		}

		public ActionResult Index()
		{
			// Only the page key is passed here; the three remaining arguments are left null.
			ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.SWProfilesIndex, null, null, null);
			ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/software-profiles");
			// A new model is created on each call, so nothing is kept between requests.
			return View(new SWProfilesModel());
		}

		private readonly ICommandsWrapperService commandsWrapperService;
	}
}
