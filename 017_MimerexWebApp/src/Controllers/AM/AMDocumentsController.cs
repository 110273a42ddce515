/*
 * Serves the asset-management documents page and two JSON endpoints that delete or restore
 * documents by id through the injected document service. Index builds the page's command bar and
 * returns an empty view model. The two POST actions turn any exception from the service into a
 * JSON error object, so the client reads success or failure from the error flag rather than from
 * the HTTP status.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.ViewModels;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using Role = Mimerex.WebApp.Infrastructure.Attributes.Roles;

namespace Mimerex.WebApp.Controllers.AM
{
    [AccessAuthorize(Roles = Role.CanReadDocumentFolder, RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
    public class AMDocumentsController : Infrastructure.Controller
    {
        IAMDocumentService documentService;
        private readonly ICommandsWrapperService commandsWrapperService;

        public AMDocumentsController(IAMDocumentService documentService, ICommandsWrapperService commandsWrapperService) : base("Documents", AppIds.AM)
        {
            this.documentService = documentService;
            this.commandsWrapperService = commandsWrapperService;
        }

        public ActionResult Index()
        {
            // Registers the DocumentsIndex command set with the new button turned on; the result
            // becomes the page's navigation.
            ViewBag.Navigation = this.commandsWrapperService.SetCommands(CommandsForPage.DocumentsIndex,
                new DocumentsHelper()
                {
                    ShowNewButton = true
                });
            ViewBag.HelpUrl = Help.GetUrl("ui/documents");
            return View("~/Views/AM/Documents/Index.cshtml", new DocumentsViewModel());
        }

        [HttpPost]
        public JsonResult Delete(IEnumerable<int> ids)
        {
            // Whatever the service throws is caught, so the client only ever gets error true plus
            // the exception message.
            try
            {
                documentService.Delete(ids);
                return Json(new { error = false });
            }
            catch (Exception e)
            {
                return Json(new { error = true, message = e.Message });
            }
        }

        [HttpPost]
        public JsonResult RestoreDeleted(IEnumerable<int> ids)
        {
            // Same error contract as Delete: error false on success, otherwise error true with the
            // exception text.
            try
            {
                documentService.RestoreDeleted(ids);
                return Json(new { error = false });
            }
            catch (Exception e)
            {
                return Json(new { error = true, message = e.Message });
            }
        }
    }
}
