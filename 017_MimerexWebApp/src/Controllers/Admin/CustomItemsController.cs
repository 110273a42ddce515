/*
 * Serves the custom items admin page and two JSON endpoints that supply column choices to
 * suggestion inputs. Both endpoints branch on the query type. "suggestion" searches columns by the
 * typed text, while "value" turns a delimited list of column ids back into id and title entries.
 * Any other type raises an HTTP 500 exception. The page action builds its navigation through the
 * command wrapper service and then renders an empty model.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Admin;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.CustomItems;
using Mimerex.WebApp.Repository.Common;
using Mimerex.WebApp.Service.Common;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.ViewModels.Admin;
using Mimerex.WebApp.ViewModels.Common;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Controller = Mimerex.WebApp.Infrastructure.Controller;

namespace Mimerex.WebApp.Controllers.Admin
{
    /// <summary>
    /// Only users in the Administrator or SettingsManager roles reach these actions, under the
    /// SDorAM module combination.
    /// </summary>
    [AccessAuthorize(Roles = "Administrator,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
    public class CustomItemsController : Controller
    {
        private readonly ICommandsWrapperService commandsWrapperService;
        public CustomItemsController(ICommandsWrapperService commandsWrapperService) : base("customItems", AppIds.Admin)
        {
            this.commandsWrapperService = commandsWrapperService;
        }

        public ActionResult Index(int id = 0)
        {
            // The optional id goes straight to the navigation commands and is 0 when the request
            // omits it.
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.CustomItemsIndex, id);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/custom-items");

            return View(new CustomItemsModel());
        }

        [OverrideAuthorization]
        public JsonResult SuggestFieldsForProcess(SuggestQueryModel model, int processId)
        {
            var repo = new CustomItemRepository();

            if (model.Type == "suggestion")
            {
                // isTicketFilter is true only for columns stored in the tHdTicket table.
                var columns = repo.FindColumnsForProcess(model.Query, processId).Select(o => new { columnId = o.iColumnId, title = o.sTitle, isTicketFilter = o.sTable == "tHdTicket" });
                return Json(columns);
            }
            else if (model.Type == "value")
            {
                var values = new List<object>();
                if (!string.IsNullOrEmpty(model.Query))
                {
                    // Only the first character of Delimiter splits the query. For example,
                    // "12,abc,0,7" with "," looks up 12 and 7 only, because text that is not a
                    // number and ids of 0 or less are skipped.
                    var columnIdsText = model.Query.Split(model.Delimiter[0]);
                    foreach (var item in columnIdsText)
                    {
                        int id = 0;
                        if (int.TryParse(item, out id) && id > 0)
                        {
                            var column = repo.GetById(id);
                            // Entries keep the order of the ids in the query, so a repeated id
                            // yields a repeated entry.
                            values.Add(new { columnId = column.iColumnId, title = column.sTitle, isTicketFilter = column.sTable == "tHdTicket" });
                        }
                    }
                }
                return Json(values);
            }
            else
            {
                // Any type other than "suggestion" or "value" ends the request with a 500 status
                // and an empty message.
                throw new CustomHttpException(HttpStatusCode.InternalServerError, "");
            }
        }

        [OverrideAuthorization]
        public JsonResult SuggestFieldsForObjectRelation(SuggestQueryModel model, IEnumerable<int> sectionIds, IEnumerable<int> excludedColumnIds, bool isNameShown = true)
        {
            var repo = new CustomItemRepository();

            if (model.Type == "suggestion")
            {
                // Suggestions here match on the query text alone and, unlike the process endpoint,
                // carry no ticket-filter flag.
                var columns = repo.SuggestFieldsForObjectRelation(model.Query).Select(o => new { columnId = o.iColumnId, title = o.sTitle });
                return Json(columns);
            }
            else if (model.Type == "value")
            {
                var values = new List<object>();
                if (!string.IsNullOrEmpty(model.Query))
                {
                    // Ids are parsed the same way as in SuggestFieldsForProcess: only the first
                    // delimiter character splits, and text that is not a number or is 0 or less is
                    // skipped.
                    var columnIdsText = model.Query.Split(model.Delimiter[0]);
                    foreach (var item in columnIdsText)
                    {
                        int id = 0;
                        if (int.TryParse(item, out id) && id > 0)
                        {
                            var column = repo.GetById(id);
                            values.Add(new { columnId = column.iColumnId, title = column.sTitle });
                        }
                    }
                }
                return Json(values);
            }
            else
            {
                throw new CustomHttpException(HttpStatusCode.InternalServerError, "");
            }
        }
    }
}
