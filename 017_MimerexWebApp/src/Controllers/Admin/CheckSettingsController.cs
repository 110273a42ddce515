/*
 * Admin page for running the settings checks: Index renders the page, and RunCheck awaits every
 * check from the check service and returns the result as the _CheckSettingsResult partial view.
 */
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Service.Common.Interfaces;
using Microsoft.AspNetCore.Mvc;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.WebApp.Models.CheckSettings;

namespace Mimerex.WebApp.Controllers.Admin
{
    [AccessAuthorize(Roles = "Administrator,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
    public class CheckSettingsController : Infrastructure.Controller
    {
        private ICheckSettingsService checkSettingsService;

        public CheckSettingsController(ICheckSettingsService checkSettingsService)
            : base(string.Empty, Models.AppIds.Admin)
        {
            this.checkSettingsService = checkSettingsService;
        }

        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// The request's cancellation token is handed to the service, so it can stop the checks
        /// when the request is aborted.
        /// </summary>
        public async Task<ActionResult> RunCheck(CancellationToken cancellationToken)
        {
            var result = await checkSettingsService.RunAllChecksAsync(cancellationToken);
            CheckSettingsModel model = result;
            return PartialView("_CheckSettingsResult", model);
        }
        
    }
}
