/*
 * Serves the software licenses page. Each request builds a licenses view model from the objects
 * service and the optional object and product ids, then sets the page's navigation commands from
 * that model's ids and renders the fixed Index view.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Commands;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.ViewModels;

namespace Mimerex.WebApp.Controllers.AM
{
    /// <summary>
    /// Applies to every action in the class: the caller needs the CanReadLicenses role and the AM
    /// plus software asset management module combination.
    /// </summary>
    [AccessAuthorize(Roles = "CanReadLicenses", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandSoftwareAssetManagement)]
    public class SoftwareLicensesController : Infrastructure.Controller
    {
        private readonly IObjectsService objectsService;
        private readonly ICommandsWrapperService commandsWrapperService;

        public SoftwareLicensesController(
            IObjectsService objectsService,
            ICommandsWrapperService commandsWrapperService
            ) : base("SoftwareLicenses", Models.AppIds.AM)
        {
            this.commandsWrapperService = commandsWrapperService;
            this.objectsService = objectsService;
        }

        public ActionResult Index(int? objectId = null, int? productId = null)
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/software/software-licenses");
            // The model must exist before the navigation is set, because the commands helper takes
            // ProductId and ObjectId from the model rather than from the raw query parameters.
            var model = new SoftwareLicensesViewModel(objectsService, objectId, productId);
            ViewBag.Navigation = commandsWrapperService.SetCommands(
                CommandsForPage.SoftwareLicensesIndex, 
                new SoftwareLicensesHelper()
                {
                    ProductId = model.ProductId,
                    ObjectId = model.ObjectId
                });
            return View("~/Views/AM/SoftwareLicenses/Index.cshtml", model);
        }
    }
}
