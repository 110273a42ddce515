using System.Threading;

namespace Mimerex.Service.Infrastructure
{
	/// <summary>
	/// The connection string of the tenant whose planner runs on the current flow. Each planner sets
	/// it before starting its tasks, and the tasks it starts inherit it, so tenants running side by
	/// side each see their own.
	/// </summary>
	public static class DatabaseConfig
	{
		private static readonly AsyncLocal<string> connectionString = new();

		public static void SetConnectionString(string value)
		{
			connectionString.Value = value;
		}

		public static string GetConnectionString()
		{
			return connectionString.Value;
		}
	}
}
