/*
 * Serves the SD module's team page: the constructor records whether the current person is a team
 * manager, and Index either builds that person's team model with navigation and help link, or
 * refuses.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Net;

namespace Mimerex.WebApp.Controllers.SD
{
    [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
    public class TeamManagementController : Infrastructure.Controller
    {
        /// <summary>
        /// Read once in the constructor from the current principal, so Index uses this snapshot.
        /// </summary>
        private bool teamManager;

        private readonly ICommandsWrapperService commandsWrapperService;

        public TeamManagementController(ICommandsWrapperService commandsWrapperService)
            : base("teamManagement", AppIds.SD)
        {
            this.commandsWrapperService = commandsWrapperService;

            ViewBag.me = PersonPrincipal.Current;
            teamManager = PersonPrincipal.Current.IsTeamManager;

        }

        public ActionResult Index(int? showOnlyDirect)
        {
            // Non-managers get a 403 Forbidden through CustomHttpException instead of a view.
            if (teamManager)
            {
                ViewBag.Heading = Localization.MyTeam;

                var model = new TeamManagementModel(PersonPrincipal.CurrentPersonId);
                // Only the value 1 enables the direct-subordinates filter, and null, 0 or any
                // other number shows the whole team; the grid receives the same flag so both
                // agree.
                model.ShowOnlyDirectSubordinates = model.tmGrid.showOnlyDirect = showOnlyDirect == 1;
                ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.TeamManagement);
                ViewBag.HelpUrl = Help.GetUrl("ui/my-team");

                return View(model);
            }
            else
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.AccessDeniedToTeamManagement));
        }
    }
}
