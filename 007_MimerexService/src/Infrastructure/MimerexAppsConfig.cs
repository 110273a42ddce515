using System.Data;
using System.Threading;
using Mimerex.Apps;
using Mimerex.Apps.Utils;
using Microsoft.Data.SqlClient;

namespace Mimerex.Service.Infrastructure
{
	/// <summary>
	/// Points the custom-apps library (011) at the tenant whose planner runs on the current flow.
	/// </summary>
	public static class MimerexAppsConfig
	{
		private static readonly AsyncLocal<string> connectionString = new();

		public static void InitTenant(string tenantConnectionString)
		{
			connectionString.Value = tenantConnectionString;
			AppsConfig.ConnectionProvider ??= new ConnectionProvider();
		}

		private class ConnectionProvider : IConnectionProvider
		{
			public IDbConnection GetDbConnection()
			{
				return new SqlConnection(connectionString.Value);
			}
		}
	}
}
