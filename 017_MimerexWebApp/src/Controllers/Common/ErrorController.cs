/*
 * Builds the error pages that the app shows, and gives each of them a CustomErrorModel made by
 * CreateErrorModel. That model holds a CustomHttpException with the page's status code and
 * localized message, the current activity's root id as the operation id, and the URL of the
 * request that failed. GetOriginalUrl takes that URL from the re-execute feature when the status
 * code pages middleware re-ran the request into this controller. Otherwise it falls back to the
 * raw request target, and then to the current path and query. Some actions turn status code pages
 * off for their response and set the status code themselves.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Resources;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using System.Diagnostics;
using System.Net;

namespace Mimerex.WebApp.Controllers.Common
{
    public class ErrorController : Microsoft.AspNetCore.Mvc.Controller
    {
        public ErrorController()
        {
        }

        public ActionResult NotFound()
        {
            // Turning status code pages off for this response keeps that middleware from acting on
            // the 404 set below, so this rendered view is what the client gets.
            IStatusCodePagesFeature statusCodePagesFeature = HttpContext.Features.Get<IStatusCodePagesFeature>();
            if (statusCodePagesFeature != null)
            {
                statusCodePagesFeature.Enabled = false;
            }

            // Set explicitly because a view result would otherwise go out with 200.
            Response.StatusCode = 404;
            var model = CreateErrorModel(HttpStatusCode.NotFound, Localization.RequesterPageDoesntExist, "NotFound");
            return View(model);
        }

        public ActionResult General()
        {
            var model = CreateErrorModel(HttpStatusCode.InternalServerError, Localization.Error, "General");
            return View(model);
        }

        public ActionResult Forbidden()
        {
            IStatusCodePagesFeature statusCodePagesFeature = HttpContext.Features.Get<IStatusCodePagesFeature>();
            if (statusCodePagesFeature != null)
            {
                statusCodePagesFeature.Enabled = false;
            }

            Response.StatusCode = 403;
            var model = CreateErrorModel(HttpStatusCode.Forbidden, Localization.RequesterPageDoesntExist, "Forbidden");
            return View(model);
        }

        /// <summary>
        /// Open to anonymous callers, because this page reports users who can't be found or have no
        /// access.
        /// </summary>
        [AllowAnonymous]
        public ActionResult UnauthorizedUser()
        {
            IStatusCodePagesFeature statusCodePagesFeature = HttpContext.Features.Get<IStatusCodePagesFeature>();
            if (statusCodePagesFeature != null)
            {
                statusCodePagesFeature.Enabled = false;
            }

            var model = CreateErrorModel(HttpStatusCode.Unauthorized, Localization.UserNotFoundOrHaveNoAccess, "UnauthorizedUser");
            return View(model);
        }

        [AllowAnonymous]
        public ActionResult AuthNotSetInDb()
        {
            var model = CreateErrorModel(HttpStatusCode.Forbidden, Localization.AuthNotSetInDb, "AuthNotSetInDb");
            return View(model);
        }

        private CustomErrorModel CreateErrorModel(HttpStatusCode statusCode, string message, string actionName)
        {
            var customEx = new CustomHttpException(statusCode, message);
            string originalUrl = GetOriginalUrl();
            string? operationId = Activity.Current?.RootId;

            return new CustomErrorModel(customEx, "Error", actionName, operationId, originalUrl);
        }

        private string? GetOriginalUrl()
        {
            // The property pattern matches only a non-null feature. A null OriginalQueryString
            // adds nothing, so for example "/Tickets/Edit" plus "?id=5" gives
            // "/Tickets/Edit?id=5", and "/Tickets" plus null gives "/Tickets".
            if (HttpContext.Features.Get<IStatusCodeReExecuteFeature>() is { } statusCodeFeature)
            {
                return statusCodeFeature.OriginalPath + statusCodeFeature.OriginalQueryString;
            }
            else if (HttpContext.Features.Get<IHttpRequestFeature>() is { RawTarget: { } rawTarget })
            {
                return rawTarget;
            }
            else
            {
                return $"{Request.Path}{Request.QueryString}";
            }
        }
    }
}
