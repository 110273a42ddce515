/*
 * Registers attribute routes first, then adds a conventional api/{controller}/{id} route in which
 * id is optional.
 */
using System.Web.Http;

namespace Mimerex.Custom.Apps.WebService
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Web API routes
            config.MapHttpAttributeRoutes();

            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }
    }
}
