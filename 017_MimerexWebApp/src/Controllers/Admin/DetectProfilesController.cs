/*
 * Shows the list of detect profiles. Its only action sets the page's navigation commands and help
 * link and renders a new DetectProfilesModel. Access requires the same roles and module
 * combination as the single-profile controller, and it passes the same "detectProfiles" key to the
 * base controller.
 */
namespace Mimerex.WebApp.Controllers.Admin;

using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.DetectProfiles;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;


[AccessAuthorize(Roles = "Administrator,AssetAdministrator,SettingsManager",
	RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandDiscoveryAgent)]
public class DetectProfilesController : Infrastructure.Controller
{
	private readonly ICommandsWrapperService commandsWrapperService;

	public DetectProfilesController(ICommandsWrapperService commandsWrapperService) : base("detectProfiles", AppIds.Admin)
	{
		this.commandsWrapperService = commandsWrapperService;
	}


	public ActionResult Index()
	{
		ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.DetectProfilesIndex);
		ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/detect-profiles");
		return View(new DetectProfilesModel());
	}
}
