/*
 * Sets up the Apps library's static configuration from the service provider. It assigns a
 * connection provider and a logger, then initializes the libraries with the optional
 * CompilationLibraries setting. The provider and logger are assigned before InitLibs runs.
 */
using Mimerex.API.Internal;
using Mimerex.Apps.Utils;
using Microsoft.Data.SqlClient;
using System.Data;

namespace Mimerex.CustomApps.WebService.AppUtils;

public static class MimerexAppsConfig
{
    public static void InitApps(IServiceProvider services)
    {
        Mimerex.Apps.AppsConfig.ConnectionProvider = new ConnectionProvider(services);
        Mimerex.Apps.AppsConfig.Logger = new AppsLogger();
        Mimerex.Apps.AppsConfig.InitLibs(services.GetService<IConfiguration>()?.GetValue<string?>("CompilationLibraries"));
    }

    private class AppsLogger : Mimerex.Apps.Utils.ILogger
    {
        private static readonly NLog.ILogger Logger = TenantDiagnosticsLog.Get();

        public void LogErrorMessage(Exception ex)
        {
            Logger.Error(ex, ex.Message);
        }

        public void LogInfoMessage(Exception ex)
        {
            // Informational messages are written at Debug level, not Info.
            Logger.Debug(ex, ex.Message);
        }

        public void LogWarningMessage(Exception ex)
        {
            Logger.Warn(ex, ex.Message);
        }
    }

    private class ConnectionProvider : IConnectionProvider
    {
        private IServiceProvider services;

        public ConnectionProvider(IServiceProvider services)
        {
            this.services = services;
        }

        /// <summary>
        /// Each call returns a new, unopened SqlConnection built from the 'Db' connection string;
        /// the caller opens and disposes it.
        /// </summary>
        public IDbConnection GetDbConnection()
        {
            return new SqlConnection(services.GetService<IConfiguration>()?.GetConnectionString("Db"));
        }
    }
}
