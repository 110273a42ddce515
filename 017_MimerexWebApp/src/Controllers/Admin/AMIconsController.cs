/*
 * Backs the icon list page. Index renders the page and its command bar, Download sends the
 * selected icons as a zip, and Delete removes a set of icons. SuggestIcon serves an autocomplete
 * that either searches by typed text or turns stored ids back into their descriptions. Delete
 * reports success or failure as JSON 1 or 0, and an unknown suggestion type ends the request with
 * a 400 status.
 */
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.ViewModels.Admin;
using Mimerex.WebApp.ViewModels.Common;
using Newtonsoft.Json;
using System;

namespace Mimerex.WebApp.Controllers.Admin
{
    [AccessAuthorize(Roles = "Administrator, AssetAdministrator, SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
    public class AMIconsController : Infrastructure.Controller
    {
        private readonly IIconService iconService;
        private readonly ICommandsWrapperService commandsWrapperService;

        public AMIconsController(
            IIconService iconService,
            ICommandsWrapperService commandsWrapperService) : base("AMIcons", Models.AppIds.Admin)
        {
            this.commandsWrapperService = commandsWrapperService;
            this.iconService = iconService;
        }

        public ActionResult Index()
        {
            ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/asset-management/am-icons");
            // The command bar receives a new AMIconsHelper, serialized to JSON, as its second
            // argument.
            ViewBag.Navigation = commandsWrapperService.SetCommands(
                CommandsForPage.AmIconsIndex,
                JsonConvert.SerializeObject(new AMIconsHelper()));

            return View("~/Views/Admin/AMIcons/Index.cshtml", new AMIconsViewModel());
        }

        [HttpPost]
        public ActionResult Download([FromBody] IEnumerable<int> ids)
        {
            // The service result for the given ids is returned as a file download named icons.zip
            // with a zip content type.
            var result = this.iconService.Download(ids);
            return File(result, "application/zip", "icons.zip");
        }

        /// <summary>
        /// Unlike Download, the ids here are not read from a JSON body; default MVC binding fills
        /// them from the form or query.
        /// </summary>
        [HttpPost]
        public ActionResult Delete(IEnumerable<int> ids)
        {
            // Any exception from the service becomes a 0 response and success becomes 1, so the
            // error itself never reaches the client.
            try
            {
                this.iconService.Delete(ids);
            }
            catch (Exception)
            {
                return Json(0);
            }

            return Json(1);
        }

        public async Task<JsonResult> SuggestIcon(SuggestQueryModel model, CancellationToken cancellationToken)
        {
            // Linking the action's token with RequestAborted lets the search stop as soon as
            // either one signals cancellation, and the using declaration disposes the linked
            // source when the action ends.
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);

            // "suggestion" searches by the typed text, while "value" turns a delimited list of
            // already chosen ids back into id and description pairs.
            if (model.Type == "suggestion")
            {
                return Json(await this.iconService.SuggestIconAsync(model.Query, cts.Token));
            }
            else if (model.Type == "value")
            {
                var resultViewModel = new List<SuggestIconViewModel>();

                if (!string.IsNullOrEmpty(model.Query))
                {
                    // Only the first character of Delimiter splits the query. For Query "3,0,x,7"
                    // with Delimiter ",", ids 3 and 7 are looked up, 0 and "x" are skipped, and
                    // any id with no stored icon is left out of the result.
                    string[] strResourceIds = model.Query.Split(model.Delimiter[0]);
                    foreach (var strResourceId in strResourceIds)
                    {
                        if (int.TryParse(strResourceId, out int resourceId) && resourceId != 0)
                        {
                            var res = this.iconService.GetById(resourceId);

                            if (res != null)
                            {
                                resultViewModel.Add(new SuggestIconViewModel(resourceId, res.txtDesc));
                            }
                        }
                    }
                }

                return Json(resultViewModel);
            }

            // Any other Type value ends the request with a 400 status whose message includes the
            // type.
            throw new Infrastructure.CustomHttpException(HttpStatusCode.BadRequest, $"Unrecognized ticket type {model.Type}");
        }
    }
}
