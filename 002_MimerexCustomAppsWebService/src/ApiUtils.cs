/*
 * Connects the web service to the Mimerex API library: InitAPI installs an application-context
 * provider, the web-service authentication provider and a database context provider, then
 * initialises the library, and DisposeAPI tears it down. The nested provider answers who the
 * current person is by reading an ApiCallContext that SetCurrentUser stores in CallContext under
 * CallContextKey, and falls back to the system person when nothing was set. It also reports the
 * caller's IP address and host name from the current HTTP request.
 */
using Mimerex.API.Setting;
using Mimerex.Context.Provider;
using Mimerex.API.Common;
using System;
using System.Runtime.Remoting.Messaging;
using System.Configuration;
using Mimerex.Custom.Apps.WebService.AAD;
using Mimerex.API.Context;
using Mimerex.Context;
using Mimerex.Global.Connection;
using Mimerex.Global;
using System.Web;
using System.Net;
using System.Web.Hosting;
using Microsoft.Data.SqlClient;

namespace Mimerex.Custom.Apps.WebService
{
    public static class ApiUtils
    {
        private const string CallContextKey = "WsToApiCallContext";
        
        class ApiCallContext
        {
            public int? CurrentPerson { get; set; }

            public ApiCallContext ()
            {
                CurrentPerson = null;
            }
        }

        class ApplicationContextProvider : IApplicationContextProvider
        {
            /// <summary>
            /// Read through CacheUtil under the key PersonSystemId, with GetSystemPersonId as the
            /// factory that fills the cache entry.
            /// </summary>
            public int PersonSystemId => Mimerex.API.Utils.CacheUtil.GetOrCreateCachedItem("PersonSystemId", () => GetSystemPersonId(), 1440, 0, true);

            public string GetApplicationName()
            {
                return "MIMEREX Custom Apps WebService";
            }

            public int GetCurrentPersonId()
            {
                // A missing context and a null CurrentPerson both yield the system person, for
                // example before any SetCurrentUser call on this call context.
                return GetContext()?.CurrentPerson ?? PersonSystemId;
            }

            public int GetSystemPersonId()
            {
                using (var conn = new SqlConnection(ConnectionStringHelper.ConnectionString))
                {
                    conn.Open();
                    var people = Person.GetSystem(conn);

                    return people.Id;
                }
            }

            public string GetUserComputerName()
            {
                HttpContext currentItems = HttpContext.Current;
                try
                {
                    // With no HttpContext the address is null, Dns.GetHostEntry throws, and the
                    // catch returns null; a failed reverse lookup for a real address instead
                    // returns the request's UserHostName.
                    return Dns.GetHostEntry(currentItems?.Request.UserHostAddress)?.HostName;
                }
                catch (Exception)
                {
                    return currentItems?.Request.UserHostName; //fallback
                }
            }

            public string GetUserIPAddress()
            {
                HttpContext currentItems = HttpContext.Current;
                return currentItems?.Request.UserHostAddress;
            }
        }

        public static void SetCurrentUser(int? currentUser)
        {
            // Reuses an existing context so that only CurrentPerson changes; passing null makes
            // GetCurrentPersonId fall back to the system person.
            var context = GetContext()?? new ApiCallContext();
            context.CurrentPerson = currentUser;
            SetContext(context);
        }

        public static void InitAPI()
        {
            Mimerex.API.Setting.ProviderSetting.ApplicationContextProvider = new ApplicationContextProvider();

            Mimerex.API.Setting.ProviderSetting.WebServiceAuthenticationProvider = AzureADHelper.GetApiAuthProvider();

            MimerexContext.DbContextProvider = new AsyncDbContextProvider(() => ConfigurationManager.ConnectionStrings["Db"].ConnectionString);

            Mimerex.API.Setting.LibraryLifecycle.Init();
        }

        public static void DisposeAPI()
        {
            Mimerex.API.Setting.LibraryLifecycle.DisposeLibrary();
        }

        private static ApiCallContext GetContext()
        {
            return CallContext.GetData(CallContextKey) as ApiCallContext;
        }

        private static void SetContext(ApiCallContext context)
        {
            CallContext.SetData(CallContextKey, context);
        }
    }
}
