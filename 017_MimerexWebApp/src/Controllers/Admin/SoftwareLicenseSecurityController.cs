/*
 * Renders the software license security index page for the Administrator or SettingsManager role
 * when both the AM and software asset management modules are present. The page's navigation
 * commands come from the injected command service and its help link from the help settings, and
 * the view gets a new empty model.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Microsoft.AspNetCore.Mvc;

namespace Mimerex.WebApp.Controllers.Admin
{
    [AccessAuthorize(Roles = "Administrator,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandSoftwareAssetManagement)]
    public class SoftwareLicenseSecurityController : Infrastructure.Controller
    {
        private const string IndexHelpUrl = "ui/administration/asset-management/software-licenses-security";
        private readonly ICommandsWrapperService commandsWrapperService;
        public SoftwareLicenseSecurityController(ICommandsWrapperService commandsWrapperService) : base("softwareLicenseSecurity", AppIds.Admin)
        {
            this.commandsWrapperService = commandsWrapperService;
        }
        public ActionResult Index()
        {
            // The commands are picked by this page's CommandsForPage entry, and the three other
            // arguments are passed as null.
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.SoftwareLicenseSecurityIndex, null, null, null);
            ViewBag.HelpUrl = Help.GetUrl(IndexHelpUrl);
            return View(new SoftwareLicenseSecurityModel());
        }
    }
}
