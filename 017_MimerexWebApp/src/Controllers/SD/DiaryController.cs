/*
 * Renders the SD diary page only for a person who holds some role in some section, and refuses
 * everyone else with a 403 and the localized access-denied text. The page starts from an empty
 * DiaryModel. Its navigation comes from the injected command service and its help link from a
 * fixed help path.
 */
using System.Net;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Controller = Mimerex.WebApp.Infrastructure.Controller;

namespace Mimerex.WebApp.Controllers.SD
{
    [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
    public class DiaryController : Controller
    {
        private readonly ICommandsWrapperService commandsWrapperService;

        public DiaryController(ICommandsWrapperService commandsWrapperService)
            : base("tickets", AppIds.SD)
        {
            this.commandsWrapperService = commandsWrapperService;
        }

        public ActionResult Index()
        {
            // The role check runs first, so a refused request never asks the command service for
            // navigation.
            if (!PersonPrincipal.CurrentPerson.HaveAnySectionAnyRole())
                throw new Infrastructure.CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.AccessDenied));

            DiaryModel model = new DiaryModel();
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.TicketsIndex);
            ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/diary");

            return View(model);
        }
    }
}
