/*
 * Shows a single news item for a provider and offers a form for sending news. Posting the form
 * runs the send model, then either renders an empty popup view or redirects to the news item's
 * page in the News controller. Both send actions set the same submit-only command set as page
 * navigation.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.SD.Interfaces;
using Microsoft.AspNetCore.Mvc;

namespace Mimerex.WebApp.Controllers.SD
{
    /// <summary>
    /// Every action in this controller inherits this check for the SD module combination.
    /// </summary>
    [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
    public class ProviderNewsController : Infrastructure.Controller
    {
        private readonly INewsService newsService;
        private readonly ICommandsWrapperService commandsWrapperService;

        public ProviderNewsController(INewsService newsService,ICommandsWrapperService commandsWrapperService)
            : base("news", AppIds.SD)
        {
            this.commandsWrapperService = commandsWrapperService;
            ViewBag.Heading = Localization.News;
            this.newsService = newsService;
        }

        public ActionResult Index(int id, int providerId)
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/news/current-news");

            // The detail view comes from a shared path rather than this controller's own view
            // folder.
            return View("~/Views/Shared/Detail/Index.cshtml", newsService.GetNewsDetail(id, providerId));
        }

        public ActionResult Send(int id)
        {
            var model = new ProviderNewsSendModel(id);

            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSend, null, null, null);
            ViewBag.Heading = Localization.SendNewsByEmailToAllTenants;
            ViewBag.HelpUrl = Help.GetUrl("ui/news/manage/send-to-all-tenants");

            return View(model);
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Send(ProviderNewsSendModel model)
        {
            // Navigation is set again here because ViewBag values from the GET request are not
            // carried over to the POST.
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSend, null, null, null);

            model.Execute();

            if (model.Popup)
                return View("PopupEmpty");

            return RedirectToAction("ShowNews", "News", new { id = model.NewsId });
        }
    }
}
