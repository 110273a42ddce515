/*
 * Serves the ticket template pages and the AJAX calls behind them. Index builds the page model and
 * sets the navigation commands and help link. Delete and Restore turn an id string into integers
 * and pass them to static TicketTemplatesModel methods. AreUsedByAnyRelatedTicketRule asks the
 * repository whether any ticket rule refers to those templates.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Repository.SD.Interfaces;
using Mimerex.WebApp.Infrastructure;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Commands;
using static System.String;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;

namespace Mimerex.WebApp.Controllers.SD
{
    /// <summary>
    /// Access requires one of the four listed roles and the SD module combination.
    /// </summary>
    [AccessAuthorize(Roles = "Administrator,SettingsManager,SectionAdmin,SolverTeam", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
    public class TicketTemplatesController : Infrastructure.Controller
    {
        private readonly ITicketTemplateRepository ticketTemplateRepository;
        private readonly ICommandsWrapperService commandsWrapperService;

        /// <summary>
        /// The base controller receives the "tickets" key and the SD application id.
        /// </summary>
        public TicketTemplatesController(ITicketTemplateRepository ticketTemplateRepository, ICommandsWrapperService commandsWrapperService) : base("tickets", AppIds.SD)
        {
            this.commandsWrapperService = commandsWrapperService;
            this.ticketTemplateRepository = ticketTemplateRepository;
        }
        public ActionResult Index(int objectId = 0)
        {
            // An objectId of 0 or less selects the parameterless model, so a plain page load gets
            // the default model.
            var model = objectId > 0 ? new TicketTemplatesModel(objectId) : new TicketTemplatesModel();

            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.TicketTemplates);
            ViewBag.HelpUrl = Help.GetUrl("ui/ticket-templates");

            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult Delete(string ids)
        {
            var intIDs = ids.ToIntList();
            // The JSON result is whatever the model's Delete reports, so the client can tell
            // whether the deletion went through.
            var success = TicketTemplatesModel.Delete(intIDs);
            return Json(success);
        }

        public JsonResult Restore(string ids)
        {
            var intIDs = ids.ToIntList();
            TicketTemplatesModel.Restore(intIDs);
            // The response is true whenever Restore returns without throwing.
            return Json(true);
        }

        public JsonResult AreUsedByAnyRelatedTicketRule(string ids)
        {
            var intIDs = ids.ToIntList();
            // Any() stops at the first related rule, so the result is true as soon as one listed
            // template is used by a rule.
            var areUsed = ticketTemplateRepository.GetAllRelatedTicketRulesForTemplates(intIDs).Any();
            return Json(areUsed);
        }
    }
}
