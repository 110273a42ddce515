/*
 * Turns the display-mode and Outlook add-in query parameters into cookies so the choice persists
 * across later requests, then flags mobile user agents in HttpContext.Items before passing the
 * request on. A query parameter takes precedence over an existing cookie; with neither present,
 * the related cookies are reset or deleted. Mobile detection results are stored per user-agent
 * string in a process-wide cache.
 */
using System.Runtime.Caching;

using Microsoft.AspNetCore.Http;

using Mimerex.API.Utils;


namespace Mimerex.WebApp.Infrastructure;


public class SetCookieMiddleware
{
    /// <summary>
    /// Shared by all requests for the life of the process and keyed by the raw user-agent string.
    /// </summary>
    private static readonly MemoryCache MobileDeviceCache = new MemoryCache("MobileDeviceIdentCache");
    private readonly RequestDelegate _next;

    public SetCookieMiddleware(RequestDelegate next) { _next = next; }

    public async Task InvokeAsync(HttpContext context)
    {
        bool NoHeading = false;

        // Only the first comma-separated value counts: ?DisplayMode=NoHeading,Full yields
        // "NoHeading", so the NoHeading cookie becomes True; any other first value gives False.
        if (context.Request != null && context.Request.Query["DisplayMode"].Count > 0)
        {
            context.Response.Cookies.Append("NoHeading", context.Request.Query["DisplayMode"].ToString().Split(',')[0] == "NoHeading" ? bool.TrueString : bool.FalseString);

            if (context.Request.Query["DisplayMode"].ToString().Split(',')[0] == "NoHeading") { NoHeading = true; }
        }
        else if (context.Request.Cookies["DisplayMode"] != null)
        {
            context.Response.Cookies.Append("NoHeading", context.Request.Cookies["DisplayMode"] == "NoHeading" ? bool.TrueString : bool.FalseString);

            if (context.Request.Cookies["DisplayMode"] == "NoHeading") { NoHeading = true; }
        }
        else
        {
            context.Response.Cookies.Append("NoHeading", bool.FalseString);
        }


        // The HttpOnly DisplayMode cookie is what the next request falls back to when its query
        // has no DisplayMode. Deleting it otherwise makes any other mode revert to the default on
        // later requests.
        if (NoHeading)
        {
            context.Response.Cookies.Append("DisplayMode", "NoHeading", new CookieOptions() { HttpOnly = true });
        }
        else
        {
            context.Response.Cookies.Delete("DisplayMode");
        }

        // A query value of "1" stores "1" and anything else stores "0". Without the parameter, an
        // existing cookie is rewritten with its own value; without either, the cookie is removed.
        if (context.Request != null && context.Request.Query["OutlookAddin"].Count > 0)
        {
            context.Response.Cookies.Append("OutlookAddin", context.Request.Query["OutlookAddin"].ToString().Split(',')[0] == "1" ? "1" : "0", new CookieOptions() { HttpOnly = true });
        }
        else if (context.Request.Cookies["OutlookAddin"] != null)
        {
            context.Response.Cookies.Append("OutlookAddin", context.Request.Cookies["OutlookAddin"], new CookieOptions() { HttpOnly = true });
        }
        else
        {
            context.Response.Cookies.Delete("OutlookAddin");
        }

        DetectMobileDevice(context);

        await _next.Invoke(context);
    }

    private void DetectMobileDevice(HttpContext context)
    {
        string UserAgent = context.Request.Headers.UserAgent.ToString();
        // An empty user agent counts as non-mobile without touching the cache; otherwise a cache
        // miss yields null and triggers detection.
        bool? IsMobile = string.IsNullOrWhiteSpace(UserAgent) ? false : MobileDeviceCache.Get(UserAgent) as bool?;

        if (!IsMobile.HasValue)
        {
            DeviceDetectorNET.DeviceDetector.SetVersionTruncation(-1);
            DeviceDetectorNET.DeviceDetector detector = new DeviceDetectorNET.DeviceDetector(UserAgent);
            detector.Parse();

            IsMobile = detector.IsMobile();

            // The sliding one-day expiry keeps frequently seen agents cached. Add leaves an
            // existing entry in place if a concurrent request stored the same agent first.
            MobileDeviceCache.Add(new CacheItem(UserAgent, IsMobile.Value), new CacheItemPolicy() { SlidingExpiration = TimeSpan.FromDays(1) });
        }

        // Removes the key before adding it, because Items.Add throws when the key already exists.
        context.Items.Remove("MobileDevice");
        context.Items.Add("MobileDevice", IsMobile.Value);
    }
}
