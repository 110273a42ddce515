/*
 * Renders the approval scheme settings page for users in the Administrator or SettingsManager role
 * with the SD module, placing page commands and a help link in ViewBag before returning the view
 * with an empty model.
 */
using System;
using Microsoft.AspNetCore.Mvc;

using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.ApprovalSchemes;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.API;

namespace Mimerex.WebApp.Controllers.SD
{
	[AccessAuthorize(Roles = "Administrator,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
	public class ApprovalSchemesController : Infrastructure.Controller
	{
		readonly ICommandsWrapperService commandsWrapperService;

		public ApprovalSchemesController(ICommandsWrapperService commandsWrapperService) : base("approvalSchemes", Models.AppIds.Admin)
		{
			this.commandsWrapperService = commandsWrapperService;
		}

		public ActionResult Index(int id = 0)
		{
			// The id is 0 when the request omits it, and goes with the onlyAddScheme key into the
			// page's command navigation.
			ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.ApprovalSchemesIndex, "onlyAddScheme", id);
			ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/approval-scheme");

			return View(new ApprovalSchemesModel());
		}
	}
}
