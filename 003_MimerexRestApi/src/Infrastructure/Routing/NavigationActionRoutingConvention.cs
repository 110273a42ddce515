/*
 * OData routing convention that picks controllers and action names from the parsed path.
 * SelectController sends Users, Groups and any first segment starting with "Query" to fixed
 * controllers and leaves the rest to the base convention. SelectAction builds an action name from
 * the HTTP method, the entity set name without its last character and the child segment. It also
 * copies keys and function parameters into route data so action parameters can bind them.
 * Templates it does not handle fall through to the base class.
 */
using System;
using System.Net.Http;
using Microsoft.AspNet.OData.Routing;
using Microsoft.AspNet.OData.Routing.Conventions;
using System.Web.Http.Controllers;
using System.Linq;
using Mimerex.Global;

namespace Mimerex.Rest.Api.Infrastructure.Routing
{
    public class NavigationActionRoutingConvention : EntitySetRoutingConvention
    {
        public override string SelectController(ODataPath odataPath, HttpRequestMessage request)
        {
            // Case-insensitive match on the first segment only; later segments play no part in the
            // controller choice.
            if ("Users".Equals(odataPath.Segments?.FirstOrDefault()?.Identifier, StringComparison.OrdinalIgnoreCase))
            {
                return "User";
            }
            if ("Groups".Equals(odataPath.Segments?.FirstOrDefault()?.Identifier, StringComparison.OrdinalIgnoreCase))
            {
                return "Group";
            }
            // Prefix match, so "Query", "QueryItems" and similar names all go to the same
            // controller.
            if (odataPath.Segments?.FirstOrDefault()?.Identifier?.StartsWith("Query", StringComparison.OrdinalIgnoreCase) == true)
            {
                return "Query";
            }

            return base.SelectController(odataPath, request);
        }

        public override string SelectAction(ODataPath odataPath, HttpControllerContext controllerContext, ILookup<string, HttpActionDescriptor> actionMap)
        {
            if (odataPath.PathTemplate == "~/entityset/action")
            {
                // The second segment is the bound action; a POST to Users/Activate gives "POST" +
                // "Activate" from Request.Method.Method, the method text as sent.
                var action = ((Microsoft.OData.UriParser.OperationSegment)odataPath.Segments[1]).Operations.First().Name;

                return controllerContext.Request.Method.Method + action;
            }

            // POST is tested before the general navigation template below, so a POST to a
            // navigation always gets a name with the literal "Post" prefix.
            if (odataPath.PathTemplate == "~/entityset/key/navigation" && controllerContext.Request.Method == HttpMethod.Post)
            {
                string parentName = odataPath.Segments[0].Identifier;
                string childName = odataPath.Segments[2].Identifier;

                var kseg = odataPath.Segments[1] as Microsoft.OData.UriParser.KeySegment;
                // Only the key part named "id" is used; it is stored under the OData key name so
                // the action can bind it.
                controllerContext.RouteData.Values[ODataRouteConstants.Key] = kseg.Keys.Where(k => k.Key == "id").FirstOrDefault().Value;

                // The cut length comes from the original name, so exactly one character is
                // dropped: for POST Users(5)/Groups this gives "Post", then "User", then the child
                // name "Groups".
                return "Post" + parentName.FirstCharToUpper().Substring(0, parentName.Length - 1)
                    + childName.FirstCharToUpper();
            }

            // Three templates share one naming rule; only the source of the child name differs.
            if (odataPath.PathTemplate == "~/entityset/key/unresolved" ||
                odataPath.PathTemplate == "~/entityset/key/property" ||
                odataPath.PathTemplate == "~/entityset/key/action")
            {
                string parentName = odataPath.Segments[0].Identifier;
                string childName = string.Empty;
                switch (odataPath.PathTemplate)
                {
                    case "~/entityset/key/unresolved":
                        // An unresolved segment has no identifier, so its raw text from the URL is
                        // used.
                        childName = ((UnresolvedPathSegment)odataPath.Segments[2]).SegmentValue;
                        break;

                    case "~/entityset/key/property":
                        childName = odataPath.Segments[2].Identifier;
                        break;

                    case "~/entityset/key/action":
                        childName = ((Microsoft.OData.UriParser.OperationSegment)odataPath.Segments[2]).Operations.First().Name;
                        break;
                }

                var kseg = odataPath.Segments[1] as Microsoft.OData.UriParser.KeySegment;
                controllerContext.RouteData.Values[ODataRouteConstants.Key] = kseg.Keys.Where(k => k.Key == "id").FirstOrDefault().Value;

                return controllerContext.Request.Method.Method
                    + parentName.FirstCharToUpper().Substring(0, parentName.Length - 1)
                    + childName.FirstCharToUpper();
            }

            // A function can be bound to the set or to one entity; the keyed form moves the
            // function segment to index 2.
            if (odataPath.PathTemplate == "~/entityset/function" || odataPath.PathTemplate == "~/entityset/key/function")
            {
                string parentName = odataPath.Segments[0].Identifier;
                int functionSegment = 1;

                if (odataPath.PathTemplate == "~/entityset/key/function")
                {
                    functionSegment = 2;
                    var kseg = odataPath.Segments[1] as Microsoft.OData.UriParser.KeySegment;
                    controllerContext.RouteData.Values[ODataRouteConstants.Key] = kseg.Keys.Where(k => k.Key == "id").FirstOrDefault().Value;
                }

                var functionName = ((Microsoft.OData.UriParser.OperationSegment)odataPath.Segments[functionSegment]).Operations.First().Name;
                // "$" is removed so that names containing it can still form method names.
                functionName = functionName.Replace("$", "");
                var parameters = ((Microsoft.OData.UriParser.OperationSegment)odataPath.Segments[functionSegment]).Parameters;
                foreach (var p in parameters)
                {
                    // Each parameter must be a constant node; its value goes into route data under
                    // the parameter name, where action parameters of that name bind.
                    controllerContext.RouteData.Values[p.Name] = ((Microsoft.OData.UriParser.ConstantNode)p.Value).Value;
                }

                // The method prefix is left out when the function name already begins with the
                // lower-cased method passed through FirstCharToUpper; otherwise the raw method
                // text, such as "GET", is prepended.
                return (functionName.StartsWith(controllerContext.Request.Method.Method.ToLower().FirstCharToUpper()) ? "" : controllerContext.Request.Method.Method)
                    + functionName.FirstCharToUpper();
            }

            // Non-POST navigation, for example GET Users(5)/Groups, gives "GET" + "User" +
            // "Groups".
            if (odataPath.PathTemplate == "~/entityset/key/navigation")
            {
                string parentName = odataPath.Segments[0].Identifier.FirstCharToUpper();
                string childName = odataPath.Segments[2].Identifier.FirstCharToUpper();

                var kseg = odataPath.Segments[1] as Microsoft.OData.UriParser.KeySegment;
                controllerContext.RouteData.Values[ODataRouteConstants.Key] = kseg.Keys.Where(k => k.Key == "id").FirstOrDefault().Value;

                return controllerContext.Request.Method.Method + parentName.Substring(0, parentName.Length - 1)
                    + childName;
            }

            // Both keys are kept: the parent key under the OData key name and the child key under
            // "secondKey". Both names lose their last character, so DELETE Users(5)/Groups(7)
            // gives "DELETE" + "User" + "Group".
            if (odataPath.PathTemplate == "~/entityset/key/navigation/key")
            {
                string parentName = odataPath.Segments[0].Identifier.FirstCharToUpper();
                string childName = odataPath.Segments[2].Identifier.FirstCharToUpper();

                var parent = odataPath.Segments[1] as Microsoft.OData.UriParser.KeySegment;
                controllerContext.RouteData.Values[ODataRouteConstants.Key] = parent.Keys.Where(k => k.Key == "id").FirstOrDefault().Value;

                var child = odataPath.Segments[3] as Microsoft.OData.UriParser.KeySegment;
                controllerContext.RouteData.Values["secondKey"] = child.Keys.Where(k => k.Key == "id").FirstOrDefault().Value;

                return controllerContext.Request.Method.Method + parentName.Substring(0, parentName.Length - 1)
                    + childName.Substring(0, childName.Length - 1);
            }

            return base.SelectAction(odataPath, controllerContext, actionMap);
        }
    }
}
