/*
 * Handles software library actions. One action reports whether the downloaded library is current.
 * Two popup flows each render a form on one post and send its data through the library service on
 * a second. Recognition requests turn product descriptions into library products sent with the
 * current person's id, and scan issue reports carry an object id and a description. Both submit
 * actions re-render their form with a field error, without calling the service, when required
 * input is empty.
 */
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.AM.Model.SwLibrary;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Commands;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.ViewModels.AM;
using System.Linq;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Controllers.AM
{
    /// <summary>
    /// Class-level rule: CanReadLicenses with the AM module, unless an action overrides it.
    /// </summary>
    [AccessAuthorize(Roles = "CanReadLicenses", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
    public class SwLibController : Infrastructure.Controller
    {
        private readonly IServerService serverService;
        private readonly ISwLibService swLibService;
        private readonly ICommandsWrapperService commandsWrapperService;

        public SwLibController(ISwLibService swLibService, IServerService serverService, ICommandsWrapperService commandsWrapperService) : base("Software", Models.AppIds.AM)
        {
            this.commandsWrapperService = commandsWrapperService;
            this.swLibService = swLibService;
            this.serverService = serverService;
        }

        public JsonResult IsUpToDate()
        {
            var model = serverService.GetSwLibSetting();
            // Hidden SaaS settings and automatic download both short-circuit to true before any
            // dates are read.
            if (API.Common.DbProperty.SaaS_HideSettings)
            {
                return Json(true);
            }
            // Any flag value other than true falls through to the date comparison.
            if (model.DownloadLib == true)
            {
                return Json(true); // potom nebudem kontrolovat aktualnost
            }
            var current = API.AM.SwLib.GetCurrentDate();
            var downloaded = API.AM.SwLib.GetDownloadedDate();

            // A missing current or downloaded date is reported as out of date, never as current.
            if (!current.HasValue || !downloaded.HasValue)
            {
                return Json(false);
            }

            // Equal dates count as up to date; the result is false only when the current date is
            // strictly later than the downloaded one.
            return Json(current.Value <= downloaded.Value);
        }

        [HttpPost]
        public ActionResult SendForRecognition(string products)
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSend);
            ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/software/recognize");
            ViewBag.isPopup = true;
            // The raw products string is handed unparsed to the view model.
            var model = new SendForRecognitionViewModel(products);
            return View("~/Views/AM/SwLib/SendForRecognition.cshtml", model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<ActionResult> SendForRecognitionPost(SendForRecognitionViewModel model, CancellationToken cancellationToken)
        {
            // Set again because this is a separate request, and the error path re-renders the same
            // popup view.
            ViewBag.isPopup = true;
            // The email is required only for non-anonymous sending; an anonymous request still
            // passes whatever email was posted.
            if (!model.SendAnonymous && string.IsNullOrEmpty(model.ContactEmail))
            {
                this.ModelState.AddModelError("ContactEmail", Localization.FillInThisField);
                return View("~/Views/AM/SwLib/SendForRecognition.cshtml", model);
            }

            // Each ProductDescriptions entry becomes one product, with the key as its name and the
            // value as its description.
            var req = new AddUnknownSwRequest
            {
                ContactEmail = model.ContactEmail,
                Products = model.ProductDescriptions.Select(p => new SwLibProduct
                {
                    Name = p.Key,
                    Description = p.Value
                }),
                FromPersonId = PersonPrincipal.CurrentPersonId,
                NotifyOnLibUpdate = model.NotifyOnLibraryUpdate
            };

            await swLibService.SendForRecognition(req, cancellationToken);

            // The empty popup page closes the flow without refreshing the main tree or grid.
            return RedirectToAction("Index", "PopupEmpty", new Models.EmptyResultModel { DoNotRefreshMainTreeOrGrid = true });
        }

        [HttpPost]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "AssetAdministrator,SoftwareAdministrator")]
        public ActionResult ReportSwScanIssue(int objectId)
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/software/report-sw-scan-issue");
            var model = new ViewModels.AM.ReportSwScanIssueViewModel()
        {
                ObjectId = objectId
            };

            return PartialView("~/Views/AM/SwLib/_ReportSWScanIssue.cshtml", model);
        }

        [HttpPost]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "AssetAdministrator,SoftwareAdministrator")]
        public async Task<ActionResult> ReportSwScanIssuePost(ViewModels.AM.ReportSwScanIssueViewModel model)
        {
            // A null or empty description re-renders the partial form with the error instead of
            // reporting.
            if (string.IsNullOrEmpty(model.IssueDescription))
            {
                this.ModelState.AddModelError("IssueDescription", Localization.FillInThisField);
                return PartialView("~/Views/AM/SwLib/_ReportSWScanIssue.cshtml", model);
            }

            var swScanIssue = new SwScanIssue
            {
                ObjectId = model.ObjectId,
                IssueDescription = model.IssueDescription,
                FromPersonId = PersonPrincipal.CurrentPersonId
            };

            // No request cancellation token is passed, so the report call is not tied to the
            // client request.
            await swLibService.ReportSwScanIssueAsync(swScanIssue, CancellationToken.None);

            // The flag object tells the client not to refresh, unlike the redirect used by the
            // recognition flow.
            return Json(new {refresh = false});
        }

    }
}
