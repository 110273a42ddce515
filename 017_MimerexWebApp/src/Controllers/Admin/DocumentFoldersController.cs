/*
 * Renders the admin document folders index page with an empty view model, the page's navigation
 * commands from the injected wrapper service, and a help link. It uses the same "documentFolders"
 * base key, AppIds.Admin value and role and module restriction as the controller that handles
 * folder edits and rights.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.ViewModels.Admin;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Web;

namespace Mimerex.WebApp.Controllers.Admin
{
    [AccessAuthorize(Roles = "Administrator, SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
    public class DocumentFoldersController : Infrastructure.Controller
    {
        private const string IndexHelpUrl = "ui/administration/asset-management/document-folders";

        private readonly ICommandsWrapperService commandsWrapperService;
        public DocumentFoldersController(ICommandsWrapperService commandsWrapperService) : base("documentFolders", AppIds.Admin)
        {
            this.commandsWrapperService = commandsWrapperService;
        }

        public ActionResult Index()
        {
            // The view model is created empty, and this action puts no data into it.
            DocumentFolderViewModel viewModel = new DocumentFolderViewModel();
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.DocumentFoldersIndex);
            ViewBag.HelpUrl = Help.GetUrl(IndexHelpUrl);
            return View("~/Views/Admin/DocumentFolders/Index.cshtml", viewModel);
        }
    }
}
