/*
 * Serves the admin list of received-message rules: the list page, a detail partial for a single
 * rule, and bulk removal. Index renders a new ReceivedMessageRulesModel with the list page's
 * commands. GetDetail renders the same details model that ReceivedMessageRuleController.Index
 * uses, but as a partial view. RemoveRules turns the comma-separated order positions into integers
 * sorted from highest to lowest and passes them, with the unparsed ids string, to
 * ReceivedMessageRule.RemoveRules.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.ReceivedMessageRules;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Infrastructure.Attributes;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Linq;

namespace Mimerex.WebApp.Controllers.Admin
{
    /// <summary>
    /// Unlike the single-rule controller, SectionAdmin is not among the allowed roles.
    /// </summary>
    [AccessAuthorize(Roles = "Administrator,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
    public class ReceivedMessageRulesController : Mimerex.WebApp.Infrastructure.Controller
    {
        private readonly ICommandsWrapperService commandsWrapperService;

        public ReceivedMessageRulesController(ICommandsWrapperService commandsWrapperService) : base("receivedMessageRules", AppIds.Admin)
        {
            this.commandsWrapperService = commandsWrapperService;
        }

        public ActionResult Index()
        {
            ViewBag.Navigation = this.commandsWrapperService.SetCommands(CommandsForPage.ReceivedMessageRulesIndex);
            ViewBag.HelpUrl = Mimerex.WebApp.Infrastructure.Help.GetUrl("ui/administration/service-desk/roles-messages");

            return View(new ReceivedMessageRulesModel());
        }

        public ActionResult GetDetail(int ReceivedMessageRuleId)
        {
            ReceivedMessageRuleDetailsModel model = ReceivedMessageRuleDetailsModel.Get(ReceivedMessageRuleId);

            return PartialView("~/Views/ReceivedMessageRule/_Detail.cshtml", model);
        }

        [HttpPost]
        public ActionResult RemoveRules(string ids, string orders)
        {
            // "2,5,3" becomes [5, 3, 2]. An empty string splits into one empty element, so
            // Int32.Parse throws, as it does for any non-numeric part; a null orders throws before
            // that.
            int[] values = orders.Split(',').Select(x => Int32.Parse(x)).OrderByDescending(c => c).ToArray();

            // The ids stay a raw string here and are handled inside RemoveRules.
            ReceivedMessageRule.RemoveRules(ids, values);

            return Json(1);
        }
    }
}
