/*
 * Adds identity to Application Insights telemetry and chooses where telemetry is sent. The
 * initializer stamps every item with a fixed role name and with the signed-in person's id when one
 * can be read; in multitenant mode it also stamps request telemetry with the tenant name. Failures
 * in these lookups are swallowed, so the item is still sent. The connection-string helper and the
 * per-request middleware both read the stored key and use one regex to tell a bare key from a full
 * connection string.
 */
using System;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Mimerex.API.Common;
using Mimerex.API.Utils;
using Mimerex.Global.Connection;
using Mimerex.WebApp.Service.Common;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.ApplicationInsights.Extensibility.Implementation;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.Options;

namespace Mimerex.WebApp.Infrastructure.Middlewares
{
    public class MimerexTelemetryInit : ITelemetryInitializer
    {
        public void Initialize(ITelemetry telemetry)
        {
            //understand which component reports telemetry event
            telemetry.Context.Cloud.RoleName = "WebApp";

            //add USER_ID to telemetry event
            try
            {
                // Context is null when telemetry is produced outside a request, and the check
                // below then skips the user id.
                var context = new HttpContextAccessor().HttpContext;

                if (context != null && (context.User.Identity?.IsAuthenticated ?? false))
                {
                    var personId = AuthenticationService.ParsePersonIdFromClaimsPrincipal(context.User);
                    if (personId.HasValue)
                    {
                        telemetry.Context.User.Id = personId.Value.ToString("G");
                    }
                }
            }
            catch (System.Exception)
            { }

            //add organization name to request telemetry
            if (Multitenant.IsEnabled)
            {
                try
                {
                    if (telemetry is RequestTelemetry rt)
                    {
                        rt.Properties["TenantName"] = Multitenant.GetCurrentOrganizationName(HttpContextExtensions.GetDnsSafeHost());
                    }
                }
                catch (System.Exception)
                {
                    //not important if it fails
                }
            }
        }

        /// <summary>
        /// Matches a value made only of hex digits and dashes, optionally padded by whitespace,
        /// such as a GUID-shaped key. Anything containing '=' or ';' fails and is treated as a full
        /// connection string.
        /// </summary>
        private static readonly Regex InstrumentationKeyDetect = new Regex(@"^\s*[-a-f\d]+\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);

        public static string GetAIConnectionString()
        {
            try
            {
                string val = DbProperty.TryGetValueOrDefault<string>("ApplicationInsightsInstrumentationKey");
                // A bare key becomes "InstrumentationKey=<key>", other values pass through
                // unchanged, and any exception yields an empty string.
                return InstrumentationKeyDetect.IsMatch(val) ? "InstrumentationKey=" + val : val;
            }
            catch (System.Exception)
            {
                return string.Empty;
            }
        }

        internal static Func<HttpContext, RequestDelegate, Task> AppInsightsMiddleware()
        {
            return async (ctx, next) =>
            {
                string val = null;
                try
                {
                    val = DbProperty.ApplicationInsightsInstrumentationKey;
                }
                catch (System.Exception)
                {
                    /*ignore*/
                }

                var config = DIContainerAccessor.Get<TelemetryConfiguration>();
                // Runs on every request, so a changed stored value takes effect on the next
                // request. A blank value disables telemetry, a bare key sets InstrumentationKey,
                // and anything else is used as a connection string.
                if (string.IsNullOrWhiteSpace(val))
                    config.DisableTelemetry = true;
                else if (InstrumentationKeyDetect.IsMatch(val))
                    config.InstrumentationKey = val;
                else
                    config.ConnectionString = val;

                await next.Invoke(ctx);
            };
        }

    }
}
