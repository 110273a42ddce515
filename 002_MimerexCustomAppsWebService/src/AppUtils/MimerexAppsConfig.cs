/*
 * Connects the apps library to this service at startup. It gives the library a SQL Server
 * connection factory and a logger, then loads the libraries named in the CompilationLibraries app
 * setting.
 */
using Mimerex.Apps.Utils;
using Microsoft.Data.SqlClient;
using System.Configuration;
using System.Data;

namespace Mimerex.Custom.Apps.WebService.AppUtils
{
    /// <summary>
    /// Mimerex apps configuration.
    /// </summary>
    public static class MimerexAppsConfig
    {
        /// <summary>
        /// Initialize mimerex apps definitions.
        /// </summary>
        public static void InitApps()
        {
            // The provider and logger are assigned before InitLibs is called, so both are already
            // set when it runs.
            Mimerex.Apps.AppsConfig.ConnectionProvider = new ConnectionProvider();
            Mimerex.Apps.AppsConfig.Logger = new AppsLogger();
            Mimerex.Apps.AppsConfig.InitLibs(ConfigurationManager.AppSettings["CompilationLibraries"]);
        }
     
        private class AppsLogger : ILogger
        {
            public void LogErrorMessage(string message)
            {
                LogUtils.LogErrorMessage(message);
            }

            public void LogInfoMessage(string message)
            {
                // Info messages from the apps library are written at debug level, not at info
                // level.
                LogUtils.LogDebugMessage(message);
            }

            public void LogWarningMessage(string message)
            {
                LogUtils.LogWarningMessage(message);
            }
        }

        private class ConnectionProvider : IConnectionProvider
        {
            public IDbConnection GetDbConnection()
            {
                // Each call builds a new SqlConnection from the Db connection string and does not
                // open it. Nothing in this class opens or disposes the connection it returns.
                return new SqlConnection(ConfigurationManager.ConnectionStrings["Db"].ConnectionString);
            }
        }
    }
}
