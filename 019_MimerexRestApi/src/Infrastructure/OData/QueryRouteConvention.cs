/*
 * Routes QueryController's Get-prefixed actions as OData entity-set GETs under "v1/query". It does
 * this by deriving the entity set from the action name.
 */
using Microsoft.AspNetCore.OData.Extensions;
using Microsoft.AspNetCore.OData.Routing;
using Microsoft.AspNetCore.OData.Routing.Conventions;
using Microsoft.AspNetCore.OData.Routing.Template;
using Microsoft.Extensions.Options;
using Microsoft.OData.Edm;
using System.Net.Http;
using Mimerex.RestApi.Controllers;

namespace Mimerex.RestApi.Infrastructure.OData
{
    public class QueryRouteConvention : IODataControllerActionConvention
    {
        private const string ControllerMethodPrefix = "Get";
        private const string QueryPathPrefix = "v1/query";

        /// <summary>
        /// The low value runs this convention before the built-in OData conventions.
        /// </summary>
        public int Order => -100;

        public bool AppliesToAction(ODataControllerActionContext context)
        {
            var actionName = context.Action.ActionName;
            if (actionName.StartsWith(ControllerMethodPrefix))
            {
                // For example, the action "GetTickets" maps to the entity set "Tickets" in the
                // query model.
                var entitySetName = actionName.Substring(ControllerMethodPrefix.Length);

                IEdmEntitySet entitySet = context.Model.EntityContainer.FindEntitySet(entitySetName);
                ODataPathTemplate odataPathTemplate = new ODataPathTemplate(
                    new EntitySetSegmentTemplate(entitySet));

                // Adds a GET selector under the query prefix. Returning true marks the action as
                // handled by this convention.
                context.Action.AddSelector(HttpMethod.Get.Method, QueryPathPrefix, context.Model, odataPathTemplate, (ODataRouteOptions)null);
                return true;
            }

            return false;
        }

        public bool AppliesToController(ODataControllerActionContext context)
        {
            // Limits the convention to QueryController under the query prefix. Other controllers
            // and prefixes keep the default routing.
            return context.Prefix == QueryPathPrefix && context.Controller.ControllerType == typeof(QueryController);
        }
    }
}
