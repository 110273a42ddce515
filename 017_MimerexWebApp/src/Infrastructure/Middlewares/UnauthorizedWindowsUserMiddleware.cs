/*
 * Middleware that stops requests from users carrying the unauthorized Windows user claim. Each
 * such request writes a system-block audit record with the claim value as the login and Windows as
 * the authentication method, then redirects to the Error controller's UnauthorizedUser action.
 * Requests for that page pass through, which keeps the redirect from looping.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model;
using Mimerex.WebApp.Service.Common.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using static Mimerex.API.Common.AuditLog;
using static Mimerex.WebApp.Service.Common.Interfaces.IAuthenticationService;


namespace Mimerex.WebApp.Infrastructure.Middlewares
{
    /// <summary>
    /// Requests from a user with the unauthorized Windows user claim are audit-logged and
    /// redirected, and are not passed on to the rest of the pipeline, except the request for the error page itself.
    /// </summary>
    public class UnauthorizedWindowsUserMiddleware
    {
        private readonly RequestDelegate _next;

        public UnauthorizedWindowsUserMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task InvokeAsync(HttpContext context)
        {
            if (context.User.HasClaim(c => c.Type == "urn:mimerex:unauthorizedWindowsUser") && !IsUnauthorizedUserPage(context))
            {

                var auditModel = AuditLog.CreateSystemBlockModel();
                auditModel.CurrentUserLogin = context.User.Claims.FirstOrDefault(c => c.Type == "urn:mimerex:unauthorizedWindowsUser")?.Value ?? "Unknown";

                var additionalData = new SortedDictionary<string, string> { { "Authentication method", AuthenticationType.Windows.ToString() } };
                AuditLog.LogAuditRecord(MessageType.SystemBlock, additionalData, auditModel);

                context.Response.Redirect(UrlHelper.Action("UnauthorizedUser", "Error"));
            }
            else
            {
                await _next(context);
            }
        }

        private static bool IsUnauthorizedUserPage(HttpContext context)
        {
            var errorUrl = UrlHelper.Action("UnauthorizedUser", "Error");
            // PathBase plus Path is compared with the generated URL, ignoring case; the query
            // string is not part of the compared value, so a request for the error page with a
            // query still counts as that page.
            return string.Equals((context.Request.PathBase + context.Request.Path).Value, errorUrl, StringComparison.OrdinalIgnoreCase);
        }
    }
}
