/*
 * Serves the data queries admin page and two POST actions that enable, disable or delete data
 * queries by id, passing the work on to the data query service. Index serializes a new
 * DataQueriesHelper to JSON as the navigation argument and renders a fixed view path.
 */
using System;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Service.Common;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.ViewModels.Admin;
using Mimerex.WebApp.ViewModels.Common;
using Microsoft.AspNetCore.Mvc;
using Controller = Mimerex.WebApp.Infrastructure.Controller;

namespace Mimerex.WebApp.Controllers.Admin
{
    [AccessAuthorize(Roles = "Administrator, SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
    public class DataQueriesController : Controller
    {
        private IDataQueryService _dataQueryService;
        private ICommandsWrapperService _commandsWrapperService;

        public DataQueriesController(IDataQueryService dataQueryService, ICommandsWrapperService commandsWrapperService) : base("DataQueries", AppIds.Admin)
        {
            _dataQueryService = dataQueryService;
            _commandsWrapperService = commandsWrapperService;
        }

        public ActionResult Index()
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/data-queries");
            // The helper is passed as a JSON string because that is the form the navigation
            // commands receive here.
            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.DataQueriesIndex, Newtonsoft.Json.JsonConvert.SerializeObject(new DataQueriesHelper()));
            return View("~/Views/Admin/DataQueries/Index.cshtml", new DataQueriesViewModel());
        }

        [HttpPost]
        public ActionResult EnableOrDisable(System.Collections.Generic.IEnumerable<int> ids, bool enable)
        {
            // An InvalidOperationException from the service comes back as a JSON string holding
            // its message, so a non-empty body marks a refused change while success returns no
            // content. Other exceptions are not caught here.
            try
            {            
                _dataQueryService.EnableOrDisable(ids, enable);
            }
            catch (InvalidOperationException exc)
            {
                return Json(exc.Message);
            }

            return new EmptyResult();
        }

        [HttpPost]
        public ActionResult Delete(System.Collections.Generic.IEnumerable<int> ids)
        {
            // Unlike EnableOrDisable, no exception is caught, so a failure in the service
            // propagates out of the action.
            _dataQueryService.Delete(ids);

            return new EmptyResult();
        }
    }
}
