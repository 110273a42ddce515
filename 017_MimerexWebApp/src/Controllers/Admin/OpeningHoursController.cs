/*
 * Serves the opening-hours administration page and a JSON lookup that returns opening-hours
 * entries as id/label pairs. The lookup either searches by free text or resolves a delimited list
 * of ids. The page action stores navigation commands built by the injected command service, adds a
 * help link and renders an empty model. The lookup creates its own repository on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Repository.SD;
using Microsoft.AspNetCore.Mvc;
using System.Net;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.OpeningHours;
using Mimerex.WebApp.Repository;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;

namespace Mimerex.WebApp.Controllers.Admin
{
    [AccessAuthorize(Roles = "Administrator,SectionAdmin,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
    public class OpeningHoursController: Infrastructure.Controller
    {
        private readonly ICommandsWrapperService commandsWrapperService;

        public OpeningHoursController(ICommandsWrapperService commandsWrapperService)
            : base("openingHours", AppIds.Admin)
        {
            this.commandsWrapperService = commandsWrapperService;
        }

        public ActionResult Index(int id = 0)
        {
            // The id from the route is handed to the command service along with the page key, and
            // the result is exposed to the view as its navigation.
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OpeningHoursIndex, id);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/operating-hours");

            return View(new OpeningHoursModel());
        }

        [OverrideAuthorization]
        public JsonResult SuggestAll(SuggestQueryModel model)
        {
            OpeningHoursRepository repository = new OpeningHoursRepository();
           
            if (model.Type == "suggestion")
            {
                // Suggestion mode hands the raw query text to the repository search and projects
                // each match to id and label.
                var data = repository.FindOpeningHours(model.Query).Select(o => new
                {
                    id = o.iOpeningHoursId,
                    label = o.sOpeningHours
                });
                return Json(data);
            }
            else if (model.Type == "value")
            {
                var data = new List<dynamic>();
                if (!String.IsNullOrEmpty(model.Query))
                {
                    // Only the first character of Delimiter splits the query. For example,
                    // "3,7,x,0" with "," resolves ids 3 and 7, while "x" and "0" are skipped by
                    // the parse-and-positive check.
                    var values = model.Query.Split(model.Delimiter[0]);
                    foreach (var value in values)
                    {
                        if (Int32.TryParse(value, out int id) && id > 0)
                        {
                            var item = repository.GetById(id);
                            data.Add(new
                            {
                                id = item.iOpeningHoursId,
                                label = item.sOpeningHours
                            });
                        }
                    }
                }
                return Json(data);
            }

            // Any Type other than the two handled modes ends in an internal-server-error response
            // with an empty message.
            throw new CustomHttpException(HttpStatusCode.InternalServerError, "");
        }
    }
}
