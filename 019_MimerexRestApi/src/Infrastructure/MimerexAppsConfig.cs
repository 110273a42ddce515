/*
 * Plugs this host's logging and database access into the Apps library through the static
 * AppsConfig settings, then initialises its libraries from the "CompilationLibraries" setting.
 */
using Mimerex.Apps;
using Mimerex.Apps.Utils;
using Mimerex.Global.Connection;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;

namespace Mimerex.RestApi.Infrastructure
{
    public static class MimerexAppsConfig
    {
        /// <summary>
        /// Forwards Apps errors, info and warnings to the tenant diagnostics NLog logger. Info
        /// messages are written at Debug level.
        /// </summary>
        private class AppsLogger : Mimerex.Apps.Utils.ILogger
        {
            private static readonly NLog.ILogger Logger = Mimerex.API.Internal.TenantDiagnosticsLog.Get();

            public void LogErrorMessage(Exception ex)
            {
                Logger.Error(ex, ex.Message);
            }

            public void LogInfoMessage(Exception ex)
            {
                Logger.Debug(ex, ex.Message);
            }

            public void LogWarningMessage(Exception ex)
            {
                Logger.Warn(ex, ex.Message);
            }
        }

        private class ConnectionProvider : IConnectionProvider
        {
            public System.Data.IDbConnection GetDbConnection()
            {
                // A new HttpContextAccessor reads the ambient current request, so the connection
                // string is chosen by request host. Outside a request the host passed in is null.
                // The caller owns the returned connection.
                return new SqlConnection(ConnectionStringHelper.GetConnectionString(new HttpContextAccessor().HttpContext?.Request.Host.Value));
            }
        }

        public static void InitApps(Microsoft.Extensions.Configuration.IConfiguration configuration)
        {
            // The provider and logger are assigned before InitLibs, so both are in place while it
            // runs.
            AppsConfig.ConnectionProvider = new ConnectionProvider();
            AppsConfig.Logger = new AppsLogger();

            AppsConfig.InitLibs(configuration.GetValue<string>("CompilationLibraries"));
        }
    }
}
