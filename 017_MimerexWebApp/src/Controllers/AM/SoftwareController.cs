/*
 * Renders the software licenses page, filtered by optional cost center, organization and search
 * text. The view model is built from those filters with the license service. The page's command
 * navigation is then configured from the model's resolved values, together with the organizations
 * the user may access.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.AM;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.ViewModels;
using Microsoft.AspNetCore.Mvc;

namespace Mimerex.WebApp.Controllers.AM
{
    [AccessAuthorize(Roles = "CanReadLicenses", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandSoftwareAssetManagement)]
    public class SoftwareController : Infrastructure.Controller
    {
        private ISoftwareLicenseService softwareLicenseService;
        private readonly ICommandsWrapperService commandsWrapperService;

        public SoftwareController(ISoftwareLicenseService softwareLicenseService, ICommandsWrapperService commandsWrapperService) : base("Software", AppIds.AM)
        {
            this.commandsWrapperService = commandsWrapperService;
            this.softwareLicenseService = softwareLicenseService;
        }

        /// <summary>
        /// All filters are optional; null values are passed straight to SoftwareViewModel.
        /// </summary>
        public ActionResult Index(string costCenter = null, int? organizationId = null, string searchedText = null)
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/software");

            var model = new SoftwareViewModel(costCenter, organizationId, searchedText, softwareLicenseService);

            var accessibleOrganizations = softwareLicenseService.GetOrganizationsUserHasRightsTo(false); //use organizations right according to which was the search done
            // Organization, cost center and modify rights come from the constructed model rather
            // than the raw parameters, and product license commands are hidden on this page.
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.SoftwareIndex, new SoftwareHelper { OrganizationId = model.OrganizationId, CostCenter = model.CostCenter, CanModify = model.CanModify, HideProductLicenseCommands = true, accessibleOrganizations = accessibleOrganizations }, null, null);

            return View("~/Views/AM/Software/Index.cshtml", model);
        }
    }
}
