/*
 * One immutable row of the Tenant table as loaded by TenantCache. GetAzureTenants opens a new
 * connection to this tenant's own database and returns every AzureAdTenant row as a fresh list.
 */
using System.Collections.Generic;
using Microsoft.Data.SqlClient;

namespace Mimerex.Global.Connection
{
	public class Tenant
	{
		public int Id { get; }
		public string Organization { get; }
		public string Domain { get; }
		public string ConnectionString { get; }
		public bool IsProvider { get; }

		public Tenant(int id, string organization, string domain, string conString, bool isProvider)
		{
			Id = id;
			Organization = organization;
			Domain = domain;
			ConnectionString = conString;
			IsProvider = isProvider;
		}

		public IEnumerable<AzureAdTenant> GetAzureTenants()
		{
			var azureTenants = new List<AzureAdTenant>();

			using (SqlConnection con = new SqlConnection(ConnectionString))
			{
				con.Open();

				using (SqlCommand cmd = new SqlCommand("SELECT * FROM AzureAdTenant", con))
				{
					using (SqlDataReader reader = cmd.ExecuteReader())
					{
						while (reader.Read())
						{
							// Direct casts throw InvalidCastException when id is not an int column
							// or AzureTenantId is DBNull.
							azureTenants.Add(new AzureAdTenant() { id = (int)reader["id"], AzureTenantId = (string)reader["AzureTenantId"] });
						}
					}
				}
			}

			return azureTenants;
		}
	}
}
