/*
 * Serves the admin page for processes and a JSON lookup endpoint for them. Index fills the ViewBag
 * with page navigation and a help link, then renders an empty ProcessesModel. SuggestAll answers
 * in one of two modes chosen by the request's Type: a text search, or resolving a delimited list
 * of ids. Both modes return objects with only the id and ticket type.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Processes;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.SD;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Mimerex.WebApp.Controllers.Admin
{
    [AccessAuthorize(
        Roles = "Administrator,SectionAdmin,SettingsManager",
        RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
    public class ProcessesController : Infrastructure.Controller
    {
        private readonly ICommandsWrapperService commandsWrapperService;

        public ProcessesController(ICommandsWrapperService commandsWrapperService)
        : base("processes", AppIds.Admin)
        {
            this.commandsWrapperService = commandsWrapperService;
        }

        public ActionResult Index(int id = 0)
        {
            // The navigation is built from the ProcessesIndex command set for the given id; a
            // request without an id uses 0.
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.ProcessesIndex, id, true);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/process");

            return View(new ProcessesModel());
        }

        [OverrideAuthorization]
        public JsonResult SuggestAll(SuggestQueryModel model)
        {
            ProcessService service = new ProcessService();
            if (model.Type == "suggestion")
            {
                // Suggestion mode passes the raw query to the search and projects each match to
                // its id and ticket type.
                IEnumerable<object> data = service.FindProcesses(model.Query)
                                                  .Select(o => new { o.id, o._TicketType });

                return Json(data);
            }
            else if (model.Type == "value")
            {
                List<object> data = new List<object>();
                if (!string.IsNullOrEmpty(model.Query))
                {
                    // Only the first character of Delimiter acts as the separator.
                    string[] ids = model.Query.Split(model.Delimiter[0]);
                    foreach (string id in ids)
                    {
                        int intId = 0;
                        // Tokens that are not positive integers are skipped. For example,
                        // "3,x,0,7" with delimiter "," loads only processes 3 and 7, in that
                        // order.
                        if (int.TryParse(id, out intId) && intId > 0)
                        {
                            var process = service.GetById(intId);
                            data.Add(new { process.id, process._TicketType });
                        }
                    }
                }
                return Json(data);
            }

            // Any other Type, including null, ends the request as an HTTP 500 error instead of
            // returning JSON.
            throw new CustomHttpException(HttpStatusCode.InternalServerError);
        }
    }
}
