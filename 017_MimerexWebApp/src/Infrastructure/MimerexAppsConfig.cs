/*
 * Prepares the apps library by assigning a connection provider before InitLibs runs; that provider
 * opens SQL connections chosen by the current request's host.
 */
using Mimerex.Apps;
using Mimerex.Apps.Utils;
using Mimerex.Global.Connection;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using System.Data;

namespace Mimerex.WebApp.Infrastructure
{
	public static class MimerexAppsConfig
	{
		public static void InitApps(IConfiguration configuration)
		{
			//call order
			AppsConfig.ConnectionProvider = new ConnectionProvider(); // becouse of AppsConfig.InitLibs - WorkflowApp, CalendarApp initialization
			AppsConfig.InitLibs(configuration.GetValue<string>("CompilationLibraries"));
		}

		private class ConnectionProvider : IConnectionProvider
		{
			public IDbConnection GetDbConnection()
			{
				// Each call returns a new SqlConnection that is not yet opened, and the caller
				// owns it.
				return new SqlConnection(ConnectionStringHelper.GetConnectionString(new HttpContextAccessor().HttpContext?.Request.Host.Value));
			}
		}
	}
}
