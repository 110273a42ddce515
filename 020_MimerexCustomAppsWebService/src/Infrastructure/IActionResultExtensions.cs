/*
 * Pulls the payload out of a controller result. A JsonResult gives its Value cast to T; any other
 * result gives default(T), and a Value of the wrong type throws on the cast.
 */
using Microsoft.AspNetCore.Mvc;

namespace Mimerex.CustomApps.WebService.Infrastructure
{
    public static class IActionResultExtensions
    {
        public static T ExtractResult<T>(this IActionResult actionResult)
        {
            return actionResult is JsonResult jsonResult ? (T)jsonResult.Value : default(T);
        }
    }
}
