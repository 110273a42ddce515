/*
 * Builds application-relative URLs without MVC's own URL helper, joining the current request's
 * path base with a controller and action or with a content path. Overloads that take an object
 * turn it into a RouteValueDictionary, and route values are always appended as query-string
 * parameters.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mimerex.Global;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.WebUtilities;

namespace Mimerex.WebApp.Infrastructure
{
    public class UrlHelper
    {
        public static string PathBase
        {
            // Falls back to "/" only when there is no current request.
            get => new HttpContextAccessor().HttpContext?.Request?.PathBase ?? "/";
        }

        /// <summary>
        /// The Index action is left out of the path: Action("Index", "Home") joins the path base
        /// with "Home", while Action("Edit", "Home") adds both "Home" and "Edit".
        /// </summary>
        public static string Action(string action, string controller) => action == "Index"
            ? StringLib.CombineUrl(PathBase, controller)
            : StringLib.CombineUrl(PathBase, controller, action);
        public static string Action(string action, string controller, object values)
        {
            if (values == null)
            {
                return Action(action, controller);
            }

            // Each public property of the object becomes one route value, so new { id = 5 } gives
            // id=5.
            var routeValues = new RouteValueDictionary(values);
            return Action(action, controller, routeValues);
        }
        public static string Action(string action, string controller, RouteValueDictionary routeValues)
        {
            string href = Action(action, controller);

            if (routeValues == null || routeValues.Count == 0)
            {
                return href;
            }

            // Each entry becomes a query parameter. AddQueryString URL-encodes keys and values and
            // appends them with '?' or '&', depending on whether the href already has a query.
            var pairs = routeValues.SelectMany(entry => ToQueryStringPairs(entry.Key, entry.Value));
            return QueryHelpers.AddQueryString(href, pairs);
        }

        private static IEnumerable<KeyValuePair<string, string>> ToQueryStringPairs(string key, object value)
        {
            if (value == null)
            {
                yield break;
            }

            // Strings are enumerable too, so they are excluded here. A collection repeats its key,
            // so ids = new[] { 1, 2 } gives ids=1&ids=2, and null items or a null value are
            // skipped.
            if (value is IEnumerable enumerable && !(value is string))
            {
                foreach (var item in enumerable)
                {
                    if (item != null)
                    {
                        yield return new KeyValuePair<string, string>(key, item.ToString());
                    }
                }
            }
            else
            {
                yield return new KeyValuePair<string, string>(key, value.ToString());
            }
        }

        /// <summary>
        /// Aliases that return exactly what the matching Action overload returns.
        /// </summary>
        public static string DefaultAction(string action, string controller) => Action(action, controller);
        public static string DefaultAction(string action, string controller, object values) => Action(action, controller, values);
        public static string DefaultAction(string action, string controller, RouteValueDictionary routeValues) => Action(action, controller, routeValues);


        public static string Content(string contentPath)
        {
            // Absolute http and https URLs are returned untouched, and this prefix check is
            // case-sensitive.
            if (contentPath.StartsWith("http:") || contentPath.StartsWith("https:"))
                return contentPath;

            // Tildes are trimmed from both ends, so "~/css/site.css" is joined to the path base as
            // "/css/site.css".
            return StringLib.CombineUrl(PathBase, contentPath.Trim('~'));
        }

        public static string Content(string contentPath, object values)
        {
            if (values == null)
            {
                return Content(contentPath);
            }

            var routeValues = new RouteValueDictionary(values);
            return Content(contentPath, routeValues);
        }

        public static string Content(string contentPath, RouteValueDictionary routeValues)
        {
            var href = Content(contentPath);

            if (routeValues == null || routeValues.Count == 0)
            {
                return href;
            }

            var pairs = routeValues.SelectMany(entry => ToQueryStringPairs(entry.Key, entry.Value));
            return QueryHelpers.AddQueryString(href, pairs);
        }
    }
}
