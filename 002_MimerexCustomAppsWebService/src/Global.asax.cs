/*
 * Boots the web application: it registers Web API routes, initialises the Mimerex API and the
 * apps, and then checks the database version.
 */
using Mimerex.Custom.Apps.WebService.AppUtils;
using Mimerex.Context;
using Mimerex.Global;
using System.Web;
using System.Web.Http;

namespace Mimerex.Custom.Apps.WebService
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(WebApiConfig.Register);
            
            ApiUtils.InitAPI();
            MimerexAppsConfig.InitApps();
            // Runs last, after InitAPI has set the database context provider and the apps have
            // been initialised.
            CheckVersion();
        }

        private static void CheckVersion()
        {
            using (var scope = MimerexContext.GetConnectionScope())
            {
                Db.CheckDbVersion(scope.LegacyConnection, scope.LegacyTransaction);
            }
        }
    }
}
