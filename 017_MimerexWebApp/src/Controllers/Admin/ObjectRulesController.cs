/*
 * Serves the administration page for object rules. Index sets the page's navigation commands and
 * help link, then renders the view. RunAllRulesAsync runs all rules and redirects back to Index.
 * GetTypeProperties returns name-template variables as JSON for the dropdowns.
 */
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.ViewModels.Admin;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Controller = Mimerex.WebApp.Infrastructure.Controller;

namespace Mimerex.WebApp.Controllers.Admin
{
	[AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.ObjectRulesModules, Roles = "Administrator, AssetAdministrator, SettingsManager")]
    public class ObjectRulesController : Controller
    {
        private readonly IObjectRulesService objectRuleService;
        private readonly IObjectService objectService;
		private readonly ICommandsWrapperService commandsWrapperService;

		public ObjectRulesController(IObjectRulesService objectRuleService, IObjectService objectService, ICommandsWrapperService commandsWrapperService) : base("ObjectRules", AppIds.Admin)
		{
			this.commandsWrapperService = commandsWrapperService;
			this.objectRuleService = objectRuleService;
            this.objectService = objectService;
        }

        public ActionResult Index(int id = 0)
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.ObjectRules, id);
			ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/object-rules");

			return View("~/Views/Admin/ObjectRules/Index.cshtml", new ObjectRulesViewModel());
        }

        public async Task<ActionResult> RunAllRulesAsync(CancellationToken cancellationToken = default)
        {
            // The linked token is cancelled when either the caller's token or the client's request
            // abort fires, so the rule run stops if the browser disconnects.
            CancellationTokenSource linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);
            await Mimerex.API.Internal.ObjectRules.RunAllRulesAsync(linkedCts.Token);

            return RedirectToAction("Index", "ObjectRules");
        }

        public JsonResult GetTypeProperties(string ids, bool isType, bool isDestination)
        {
			List<NestedDropdownListItem> result = new List<NestedDropdownListItem>();

            // ids is a comma-separated list, for example "3,7" yields 3 and 7.
            IEnumerable<int> typeIds = ids.ToIntList(',');
            // With no ids given, the full set of variables is returned instead of type-specific
            // ones.
            if (!typeIds.Any())
            {
                return Json(objectRuleService.GetNameTemplateAllVariables(isDestination));
			}
            IEnumerable<int> classIds = typeIds;
            // When ids are object ids rather than type ids, each object is looked up and replaced
            // by its lintClassId, so both cases reach the service as class ids.
            if (!isType)
            {
                classIds = typeIds.Select(id => objectService.GetByIdOrNotExists(id).lintClassId);
            }

            // isDestination is passed through unchanged to select which set of variables applies.
            result.AddRange(objectRuleService.GetNameTemplateSpecificVariables(classIds, isDestination));

            return Json(result);
        }
    }
}
