/*
 * Adds DefaultAction overloads to MVC's IUrlHelper that always generate through the route named
 * "Default". Each overload copies the given route values, then writes the action, and the
 * controller when one is passed, over any keys of the same name, so those arguments win over the
 * route values.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;

namespace Mimerex.WebApp.Infrastructure
{
    public static class UrlHelperExtensions
    {
        /// <summary>
        /// Without a controller argument, routing takes the controller from the current request's
        /// ambient values. If the Default route cannot produce a URL, RouteUrl returns null.
        /// </summary>
        public static string DefaultAction(this IUrlHelper urlHelper, string actionName) =>
            Microsoft.AspNetCore.Mvc.UrlHelperExtensions.RouteUrl(urlHelper, "Default", (object)new { action = actionName });
        public static string DefaultAction(
            this IUrlHelper urlHelper,
            string actionName,
            object routeValues)
        {
            // A null routeValues gives an empty dictionary, so only the action is set. For
            // example, routeValues new { action = "Old", id = 3 } with actionName "Edit" yields
            // action Edit and id 3.
            var ar = new RouteValueDictionary(routeValues)
            {
                ["action"] = actionName
            };
            return Microsoft.AspNetCore.Mvc.UrlHelperExtensions.RouteUrl(urlHelper, "Default", (object)ar);
        }
        public static string DefaultAction(
            this IUrlHelper urlHelper,
            string actionName,
            string controllerName) =>
            Microsoft.AspNetCore.Mvc.UrlHelperExtensions.RouteUrl(urlHelper, "Default", (object)new { action = actionName, controller = controllerName });
        public static string DefaultAction(
            this IUrlHelper urlHelper,
            string actionName,
            RouteValueDictionary routeValues)
        {
            var ar = new RouteValueDictionary(routeValues)
            {
                ["action"] = actionName
            };
            return Microsoft.AspNetCore.Mvc.UrlHelperExtensions.RouteUrl(urlHelper, "Default", (object)ar);
        }
        public static string DefaultAction(
            this IUrlHelper urlHelper,
            string actionName,
            string controllerName,
            object routeValues)
        {
            // Both action and controller are written after the copy, overriding any such keys from
            // routeValues.
            var ar = new RouteValueDictionary(routeValues)
            {
                ["action"] = actionName,
                ["controller"] = controllerName
            };
            return Microsoft.AspNetCore.Mvc.UrlHelperExtensions.RouteUrl(urlHelper, "Default", (object)ar);
        }
        public static string DefaultAction(
            this IUrlHelper urlHelper,
            string actionName,
            string controllerName,
            RouteValueDictionary routeValues)
        {
            var ar = new RouteValueDictionary(routeValues)
            {
                ["action"] = actionName,
                ["controller"] = controllerName
            };
            return Microsoft.AspNetCore.Mvc.UrlHelperExtensions.RouteUrl(urlHelper, "Default", (object)ar);
        }
        public static string DefaultAction(
            this IUrlHelper urlHelper,
            string actionName,
            string controllerName,
            object routeValues,
            string protocol)
        {
            var ar = new RouteValueDictionary(routeValues)
            {
                ["action"] = actionName,
                ["controller"] = controllerName
            };
            // Passing a protocol makes RouteUrl return an absolute URL with that scheme and the
            // current host.
            return Microsoft.AspNetCore.Mvc.UrlHelperExtensions.RouteUrl(urlHelper, "Default", (object)ar, protocol);
        }
        public static string DefaultAction(
            this IUrlHelper urlHelper,
            string actionName,
            string controllerName,
            RouteValueDictionary routeValues,
            string protocol,
            string hostName)
        {
            var ar = new RouteValueDictionary(routeValues)
            {
                ["action"] = actionName,
                ["controller"] = controllerName
            };
            // The given host name replaces the current request's host in the absolute URL.
            return Microsoft.AspNetCore.Mvc.UrlHelperExtensions.RouteUrl(urlHelper, "Default", (object)ar, protocol, hostName);
        }
    }
}
