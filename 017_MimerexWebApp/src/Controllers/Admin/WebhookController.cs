/*
 * Serves the administration pages for webhooks. Index renders the full page and Detail renders the
 * same model as a partial. Both load it through WebhookDetailViewModel.LoadModel and throw
 * EntityNotFoundException when it returns null. Delete and EnableOrDisable change batches of ids
 * through a WebhookService that the controller creates itself rather than receives from the
 * constructor. The two POST actions report failure differently. Delete turns any exception into a
 * 500 carrying the message. EnableOrDisable returns only InvalidOperationException messages as
 * JSON with a normal status and lets any other exception escape.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Exceptions;
using Mimerex.WebApp.Service.Common;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.ViewModels.Admin.Settings;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;

namespace Mimerex.WebApp.Controllers.Admin
{
    [AccessAuthorize(Roles = "Administrator,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDandEnterpriseApi)]
    public class WebhookController : Infrastructure.Controller
    {
        private readonly IWebhookService webhookService;
        private readonly ICommandsWrapperService commandsWrapperService;

        public WebhookController(ICommandsWrapperService commandsWrapperService) : base("settingsAM", AppIds.Admin)
        {
            this.commandsWrapperService = commandsWrapperService;
            // Each controller instance builds its own service, so it can't be swapped through
            // dependency injection like commandsWrapperService.
            webhookService = new WebhookService();
        }

        public ActionResult Index(int id)
        {
            // An id of zero or below skips loading entirely. For example, Index(0) ends in the
            // empty result at the bottom rather than a not-found error.
            if (id > 0)
            {
                var model = WebhookDetailViewModel.LoadModel(id);
                if (model == null)
                {
                    throw new EntityNotFoundException(id);
                }

                // The helper describes exactly one selected webhook and its current enabled state,
                // so the page commands are built for that single item.
                ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.WebhooksIndex, new WebhooksHelper()
                {
                    WebhookId = id,
                    Enabled = model.Enabled,
                    SelectedCount = 1
                });

                ViewBag.HelpUrl = Help.GetUrl("ui/administration/settings/webhooks/detail");

                return View("~/Views/Admin/Webhook/Index.cshtml", model);
            }

            return new EmptyResult();
        }

        public ActionResult Detail(int id)
        {
            if (id > 0)
            {
                var model = WebhookDetailViewModel.LoadModel(id);
                if (model == null)
                {
                    throw new EntityNotFoundException(id);
                }

                return PartialView("~/Views/Admin/Webhook/_Detail.cshtml", model);
            }

            return new EmptyResult();
        }

        [HttpPost]
        public ActionResult Delete(IEnumerable<int> ids)
        {
            try
            {
                // When no ids bind, the service is not called and the request still succeeds with
                // an empty body.
                if (ids != null)
                {
                    webhookService.Delete(ids);
                }
            }
            catch (System.Exception ex)
            {
                // Any failure, whatever its type, is sent back as a 500 with the exception message
                // as the body.
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            return new EmptyResult();
        }

        [HttpPost]
        public ActionResult EnableOrDisable(IEnumerable<int> ids, bool enable)
        {
            try
            {
                if (ids != null)
                {
                    webhookService.EnableOrDisable(ids, enable);
                }
            }
            catch (System.InvalidOperationException ex)
            {
                // The message comes back as a JSON string with a success status, so the caller
                // must inspect the body to notice the failure.
                return Json(ex.Message);
            }

            return new EmptyResult();
        }
    }
}
