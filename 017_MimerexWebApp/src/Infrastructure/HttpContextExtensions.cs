/*
 * Request helpers: read a value from the query string or form, interpret checkbox and Outlook
 * add-in flags, test for AJAX calls and classify the device as Outlook add-in, mobile or desktop.
 * GetDeviceType builds on IsOutlookAddin and a "MobileDevice" entry in HttpContext.Items.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using System;


namespace Mimerex.WebApp.Infrastructure;

public static class HttpContextExtensions
{
    public static string GetParam(this HttpContext context, string key)
    {
        // The query string wins over the form; several values for one key come back joined by
        // commas.
        if (context.Request.Query.ContainsKey(key))
        {
            return context.Request.Query[key];
        }

        // Form is read only for form content types, since reading it otherwise throws.
        if (context.Request.HasFormContentType && context.Request.Form.ContainsKey(key))
        {
            return context.Request.Form[key];
        }

        return null;
    }

    public static bool GetCheckboxValue(this HttpContext context, string key)
    {
        var value = context.GetParam(key);
        // An MVC checkbox also posts a hidden "false", so a checked box arrives as "true,false";
        // any "true" part counts.
        return value != null && value.Split(',').Contains("true");
    }

    public static string GetDnsSafeHost() => new Uri(new HttpContextAccessor().HttpContext?.Request.GetEncodedUrl()).DnsSafeHost;

    public static bool IsAjaxRequest(this HttpContext context) => context.Request.Headers["X-Requested-With"] == "XMLHttpRequest";

    public static bool IsOutlookAddin(this HttpContext context)
    {
        if (context != null)
        {
            // True when the cookie is "1" or the first comma-separated query value is "1", e.g.
            // "1,0".
            return context.Request.Cookies["OutlookAddin"] == "1" ||
                   (context.Request.Query["OutlookAddin"].Count > 0 &&
                    context.Request.Query["OutlookAddin"].ToString().Split(',')[0] == "1");
        }

        return false;
    }

    public static string GetDeviceType(this HttpContext context)
    {
        if (context != null && context.IsOutlookAddin())
        {
            return "OA";
        }
        // The add-in check takes precedence; the Items value, when present, must be a bool or the
        // cast throws.
        if (context?.Items["MobileDevice"] != null && (bool)context.Items["MobileDevice"])
        {
            return "Mobile";
        }
        return "Desktop";
    }
}
