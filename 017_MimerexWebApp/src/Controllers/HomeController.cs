/*
 * Sends users to their start page, answers a running check, and renders error pages. Index picks
 * the redirect from which modules ActivationHelper reports as activated, the person's roles and
 * the StartPage setting. Error serves anonymous visitors by mapping a status code to one of the
 * Error views. ErrorHandler renders an exception that the exception handler middleware passed on,
 * and logs it to the tenant diagnostics log. GetOperationId supplies the activity root id only
 * when telemetry is enabled.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;

using Mimerex.API.Internal;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.Custom;
using Mimerex.WebApp.Models;

using Microsoft.ApplicationInsights;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;

namespace Mimerex.WebApp.Controllers
{
    [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
    public class HomeController : Infrastructure.Controller
    {
        private readonly TelemetryClient telemetryClient;

        public HomeController(TelemetryClient telemetryClient) : base("", Models.AppIds.SD)
        {
            this.telemetryClient = telemetryClient;
        }

        public ActionResult Index()
        {
            // Culture-sensitive, case-sensitive match with "tickets"; a null setting compares as
            // less and gives false.
            bool startPageSettingIsTickets = string.Compare(CurrentUserSettings.StartPage.Value, "tickets") == 0;
            bool onlyAMIsActive = !ActivationHelper.IsSdActivated && ActivationHelper.IsAmActivated;
            // Portal is the default. The Objects branch is tested first, so it wins when
            // IsAmActivated holds without IsSdActivated and the person passes HaveAnyAMRole.
            // Otherwise Tickets is chosen when IsSdActivated holds and the start page is
            // "tickets". For example, with neither IsSdActivated nor a matching role, the user
            // goes to Portal.
            ActionResult redirectAction = RedirectToAction("Index", "Portal");
            if (onlyAMIsActive && PersonPrincipal.CurrentPerson.HaveAnyAMRole())
            {
                redirectAction = RedirectToAction("Index", "Objects");
            }
            else if (ActivationHelper.IsSdActivated && startPageSettingIsTickets)
            {
                redirectAction = RedirectToAction("Index", "Tickets");
            }

            return redirectAction;
        }

        public ActionResult IsRunning()
        {
            return Json(true);
        }

        // the error page of the pages open to a visitor who isn't signed in (feedback, a guest's ticket link)
        [AllowAnonymous]
        public ActionResult Error(int errorCode)
        {
            // Codes other than 403 and 404 fall through to the General view with that code; for
            // example, 500 builds a CustomHttpException for InternalServerError.
            switch ((HttpStatusCode)errorCode)
            {
                case HttpStatusCode.Forbidden:
                    var model = new CustomErrorModel(new CustomHttpException(HttpStatusCode.Forbidden), "Home", nameof(Error), GetOperationId(), null);
                    return View("~/Views/Error/Forbidden.cshtml", model);
                case HttpStatusCode.NotFound:
                    var originalFeature = HttpContext.Features.Get<IHttpRequestFeature>();
                    // The raw request target is both the URL shown on the page and the text
                    // checked for "/Custom/".
                    string originalPath = originalFeature?.RawTarget;
                    string operationId = GetOperationId();
                    var errorModel = new CustomErrorModel(new CustomHttpException(HttpStatusCode.NotFound), "Home", nameof(Error), operationId, originalPath);
                    // For a path containing "/Custom/", the custom assembly is compiled. The
                    // thrown CustomHttpException, or one thrown by Compile, replaces the plain 404
                    // model. Any other exception type from Compile is not caught here.
                    if (originalPath != null && originalPath.Contains("/Custom/"))
                    {
                        try
                        {
                            CustomAssembly.Compile(false);
                            throw new CustomHttpException(HttpStatusCode.InternalServerError, Resources.Localization.CustomFormsBuildSucceeded);
                        }
                        catch (CustomHttpException customHttpEx)
                        {
                            // For example, "/Custom/Forms/Edit?id=3" splits into "", "Custom",
                            // "Forms" and "Edit?id=3". That gives controller "Forms" and action
                            // "Edit" once the query part is cut off.
                            string[] pathParts = originalPath.Split("/");
                            string controllerName = pathParts.SkipLast(1).Last();
                            string actionName = pathParts.Last().Split('?')[0];
                            errorModel = new CustomErrorModel(customHttpEx, controllerName, actionName, operationId, originalPath);
                        }
                    }
                    // Full view paths are needed because this controller is Home and its default
                    // view folder has no error views.
                    return View("~/Views/Error/NotFound.cshtml", errorModel);
            }

            var customErrorModel = new CustomErrorModel(new CustomHttpException((HttpStatusCode)errorCode), "Home", nameof(Error), GetOperationId(), null);
            return View("~/Views/Error/General.cshtml", customErrorModel);
        }

        public ActionResult ErrorHandler()
        {
            string viewName = "~/Views/Error/General.cshtml";
            CustomErrorModel model;
            string operationId = GetOperationId();
            // This feature is present only when the exception handler middleware re-executed the
            // request after an exception; a direct request to this action takes the else branch.
            var exceptionFeature = HttpContext.Features.Get<IExceptionHandlerPathFeature>();
            if (exceptionFeature != null)
            {
                System.Exception ex = exceptionFeature.Error;
                var routeValues = exceptionFeature.RouteValues;
                // The casts assume both route values are strings. A missing value (or no route
                // values, before routing ran) reads as "Unknown", as the error model needs a name.
                string controllerName = (string)routeValues?["controller"] ?? "Unknown";
                string actionName = (string)routeValues?["action"] ?? "Unknown";
                string msg = "Unhandled runtime exception";
                // The original exception is kept as the inner exception of the logged
                // CustomHttpException.
                var customEx = new CustomHttpException(HttpStatusCode.InternalServerError, msg, ex);
                TenantDiagnosticsLog.Get().Error(customEx, msg, operationId);
                // exceptionFeature.Path is the path of the request that threw.
                model = new CustomErrorModel(customEx, controllerName, actionName, operationId, exceptionFeature.Path);
            }
            else
            {
                string msg = "Exception detected but no context was provided";
                var customEx = new CustomHttpException(HttpStatusCode.InternalServerError, msg);
                TenantDiagnosticsLog.Get().Error(customEx, msg, operationId);
                model = new CustomErrorModel(customEx, "Unknown", "Unknown", operationId, null);
            }
            return View(viewName, model);
        }

        string GetOperationId()
        {
            // Comparing with true treats a null client the same as disabled telemetry.
            if (telemetryClient?.IsEnabled() != true)
            {
                return null;
            }

            return Activity.Current?.RootId;
        }
    }
}
