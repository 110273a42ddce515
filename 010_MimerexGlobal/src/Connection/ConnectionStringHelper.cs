using System;
using Microsoft.Data.SqlClient;

namespace Mimerex.Global.Connection
{
	/// <summary>
	/// Helper to get connection strings
	/// </summary>
	public static class ConnectionStringHelper
    {
        private enum OleDbProvider
        {
            SqlOleDb,
			MsOleDbSql,
			MsOleDbSql19
		}		

		private const string ActiveDirectoryMSI = "ActiveDirectoryMSI";
		private const string ActiveDirectoryInteractive = "ActiveDirectoryInteractive";

		/// <summary>
		/// Gets the connection string.
		/// </summary>
		/// <param name="domain">Used when multi tenant is enabled</param>
		/// <returns></returns>
		public static string GetConnectionString(string domain)
		{
			// In multitenant mode the domain is lowercased, because tenant lookup compares it to
			// lowercased stored domains. A null domain leads to an exception from the lookup.
			if (Multitenant.IsEnabled)
				return Multitenant.GetCurrentConnectionString(domain?.ToLower());
		
			return Multitenant.GetSingleTenantConnectionString();
		}

		/// <summary>
		/// Gets the name of the database.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		/// <returns></returns>
		public static string GetDatabaseName(string connectionString)
        {
            try
            {
                var sqlBuilder = new SqlConnectionStringBuilder(connectionString);
                return sqlBuilder.InitialCatalog;
            }
            catch
            {
                // A connection string that cannot be parsed gives an empty name rather than an
                // exception.
                return string.Empty;
            }
        }

		private static string GetAuthentication(SqlConnectionStringBuilder sqlBuilder)
		{
			var authenticationValue =sqlBuilder["Authentication"].ToString();

			// The comparison ignores case, so any spelling of ActiveDirectoryInteractive is mapped
			// to ActiveDirectoryMSI.
			if (authenticationValue.ToLower() == ActiveDirectoryInteractive.ToLower())
				 return ActiveDirectoryMSI;

            return authenticationValue;
        }

	}
}
