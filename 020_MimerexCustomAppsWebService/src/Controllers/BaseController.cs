/*
 * Gives controllers a cached app invoker and an Invoke wrapper. The wrapper reads the caller's
 * person id from a request header, runs the callback through the invoker and reports the elapsed
 * time in a response header.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Linq;
using Mimerex.API.Utils;
using Mimerex.Apps.API;
using Mimerex.Apps;
using Microsoft.AspNetCore.Mvc;

namespace Mimerex.CustomApps.WebService.Controllers
{
    public abstract class BaseController : Controller
    {
        protected IAppInvoker AppInvoker
        {
            get
            {
                // One DatabaseAppInvoker is shared under the cache key "WS_AppInvoker" with a
                // 19-hour expiration, instead of one being created per request.
                return CacheUtil.GetOrCreateCachedItem(
                        cacheId: "WS_AppInvoker",
                        itemCreator: () => { return new DatabaseAppInvoker(); },
                        cacheExpiration: TimeSpan.FromHours(19),
                        flags: CacheUtil.SpecialCacheFlags.RefreshCache);
            }
        }

        /// <summary>
        /// Central per-request invoke, used to compute the server-side execution duration
        /// surfaced via the <c>X-Mimerex-CAServerDurationMs</c> response header.
        /// </summary>
        protected void Invoke<T>(
            Func<T, bool> call,
            IAppInvoker.CertifiedAppsMode certifiedAppsMode,
            [CallerMemberName] string callingMethod = null)
            where T : ICustomWS
        {
            // A missing HttpContext or header makes the comparison false, so personIdHeaderValue
            // becomes null and personId below becomes 0. This means personId is never null here.
            var personIdHeaderValue = HttpContext?.Request.Headers.TryGetValue("X-Mimerex-CAPersonId", out var value) == true ? value.FirstOrDefault() : null;
            int? personId = string.IsNullOrEmpty(personIdHeaderValue) ? 0 : int.Parse(personIdHeaderValue);

            // Timing covers only the invoker call, and the header is written only if that call
            // returns without throwing.
            var sw = Stopwatch.StartNew();
            AppInvoker.Invoke(call, certifiedAppsMode, personId, callingMethod);
            sw.Stop();

            HttpContext?.Response.Headers.Append("X-Mimerex-CAServerDurationMs", sw.ElapsedMilliseconds.ToString());
        }

        /// <summary>
        /// Adapts a void callback to the Func overload by always returning true. callingMethod is
        /// forwarded explicitly so that the name recorded is the controller action's, not this
        /// overload's.
        /// </summary>
        protected void Invoke<T>(Action<T> call, IAppInvoker.CertifiedAppsMode certifiedAppsMode, [CallerMemberName] string callingMethod = null) where T : ICustomWS
        {
            Func<T, bool> wrappedCall = action =>
            {
                call(action);
                return true;
            };
            Invoke<T>(wrappedCall, certifiedAppsMode, callingMethod);
        }
    }
}
