/*
 * Holds the Tenant table's rows in memory and reloads them from the tenants database when nothing
 * is loaded or the last load is at least minutesToChache minutes old. Tenants checks NeedsRefresh,
 * then checks again under the static lock, so a thread that waited on the lock reuses a list
 * another thread just loaded. Each reload builds a new list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;

namespace Mimerex.Global.Connection
{
	public class TenantCache
	{
		public const string TenantConnectionStringName = "MimerexTenants";
		private const int minutesToChache = 1;

		private static readonly object cacheLock = new object();
		private readonly Func<string> tenantDbConnectionString;
		private IEnumerable<Tenant> tenants;

		public TenantCache() : this(Multitenant.GetMultitenantConnectionString)
		{
		}

		private DateTime lastCacheUpdate = DateTime.MinValue;

		public TenantCache(Func<string> tenantDbConnectionString)
		{
			this.tenantDbConnectionString = tenantDbConnectionString;
		}

		public IEnumerable<Tenant> Tenants
		{
			get
			{
				if (NeedsRefresh())
				{
					lock (cacheLock)
					{
						if (NeedsRefresh())
						{
							tenants = getTenants();

							lastCacheUpdate = DateTime.Now;
						}
					}
				}

				return tenants;
			}
		}

		private bool NeedsRefresh()
		{
			// Example: after a load at time t, a read at t+59 seconds reuses the list and a read
			// at t+60 seconds reloads it.
			return tenants == null || ((DateTime.Now - lastCacheUpdate).TotalMinutes >= minutesToChache);
		}

		public void Refresh()
		{
			lock (cacheLock)
			{
				// A null list forces the next Tenants read to reload, whatever lastCacheUpdate
				// holds.
				tenants = null;
			}
		}

	   private List<Tenant> getTenants()
		{
			var tenants = new List<Tenant>();

			using (var conn = new SqlConnection(tenantDbConnectionString()))
			{
				conn.Open();
				using (var cmd = new SqlCommand("select * from Tenant", conn))
				{
					using (var reader = cmd.ExecuteReader())
					{
						while (reader.Read())
						{
							int id = int.Parse(reader["id"].ToString());
							string org = reader["Organization"].ToString();
							string domain = reader["Domain"].ToString();
							string conString = reader["ConnectionString"].ToString();
							bool isProvider = (bool)reader["IsProvider"];

							var tenant = new Tenant(id, org, domain, conString, isProvider);
							tenants.Add(tenant);
						}
					}
				}
			}

			return tenants;
		}

	}
}
