using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using Microsoft.Data.SqlClient;

namespace Mimerex.Global.Connection
{
	public static class Multitenant
	{
		/// <summary>
		/// The multi tenant is the way the application is deployed in the cloud (several organization under one app)
		/// This is needed for setup scenario when I need to access the Tenant table.
		/// </summary>
		public static bool IsEnabled => GetMultitenantConnectionString() != null;

		public static Tenant GetCurrentTenant(string domain)
		{
			Tenant tenant = null;

			if (IsEnabled)
			{
				tenant = GetTenantForDomain(domain);
			}

			return tenant;
		}

		public static string GetCurrentConnectionString(string domain)
		{
			return GetCurrentTenant(domain)?.ConnectionString;
		}

		public static IEnumerable<Tenant> AllTenants => TenantCache.Tenants;

		/// <summary>
		/// Providers are in 1:N relation with organization: 1 provider serves multiple organizations
		/// Has needed fields (link app url and domain) to create link (on login page for particular organization)
		/// </summary>
		public static IEnumerable<Tenant> AllProviders => AllTenants.Where(t => t.IsProvider);
		public static string GetCurrentOrganizationName(string domain) => GetCurrentTenant(domain)?.Organization;

		public static bool CurrentIsProvider(string domain) => GetCurrentTenant(domain)?.IsProvider ?? false;

		/// <summary>
		/// Replaceable delegate, so the configuration source can be swapped. Multitenant mode is
		/// enabled only when this returns non-null.
		/// </summary>
		public static Func<string> GetMultitenantConnectionString = 
			() => ConfigurationManager.ConnectionStrings["MimerexTenants"]?.ConnectionString;

		public static Func<string> GetSingleTenantConnectionString =
				() => ConfigurationManager.ConnectionStrings["Db"]?.ConnectionString;

		private static TenantCache TenantCache = new TenantCache();

		/// <summary>
		/// Single throws when there is no match or when there are duplicates. Either case forces
		/// one cache reload and one retry before reporting an unknown tenant. The domain argument
		/// must already be lowercase.
		/// </summary>
		public static Tenant GetTenantForDomain(string domain, bool refreshCacheWhenNotFound = true)
		{
			try
			{
				// A tenant row with a null domain cannot occur here, because the cache turns DB
				// nulls into empty strings.
				return TenantCache.Tenants.Single(t => t.Domain.ToLower() == domain);
			}
			catch (InvalidOperationException)
			{
				if (refreshCacheWhenNotFound)
				{
					RefreshCache();
					return GetTenantForDomain(domain, false);
				}

				throw new UnknownTenantException(domain);
			}
		}

		public static string GetConnectionStringForDomain(string domain)
		{ 
			return GetTenantForDomain(domain).ConnectionString;
		}

		public static string GetConnectionStringForTenantId(int tenantId, bool refreshCacheWhenNotFound = true)
		{
			try
			{
				return TenantCache.Tenants.Single(t => t.Id == tenantId).ConnectionString;
			}
			catch (InvalidOperationException)
			{
				if (refreshCacheWhenNotFound)
				{
					RefreshCache();
					return GetConnectionStringForTenantId(tenantId, false);
				}

			   throw new UnknownTenantException(tenantId);
			}
		}

		public static Tenant GetTenantFromOrganizationName(string organization, bool refreshCacheWhenNotFound = true)
		{
			try
			{
				// Matching ignores case using the current culture, so the result can differ
				// between server cultures.
				return Multitenant.AllTenants.Single(t => t.Organization.Equals(organization, StringComparison.CurrentCultureIgnoreCase));
			}
			catch (InvalidOperationException)
			{
				if (refreshCacheWhenNotFound)
				{
					RefreshCache();
					return GetTenantFromOrganizationName(organization, false);
				}

				throw new UnknownTenantException(organization);
			}
		}

		public static string GetDomainFromOrganizationName(string organization) => Multitenant.GetTenantFromOrganizationName(organization).Domain;

		/// <summary>
		/// Replaces the whole cache, so the next access reloads from the tenant database.
		/// </summary>
		public static void RefreshCache() => TenantCache = new TenantCache();
	}
}
