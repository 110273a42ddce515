using System;
using System.Threading;
using Hangfire;
using Microsoft.Extensions.Configuration;
using Mimerex.API.Context;
using Mimerex.API.Setting;
using Mimerex.API.Setting.Hangfire;
using Mimerex.Context;
using Mimerex.Context.Provider;

namespace Mimerex.Service.Infrastructure
{
	/// <summary>
	/// Sets the core library (008) up for the service: once at start with ConfigureMimerexAPI, then
	/// per tenant flow with InitTenant.
	/// </summary>
	public static partial class APIConfig
	{
		private static readonly AsyncLocal<string> organization = new();

		public static void ConfigureMimerexAPI(IServiceProvider services, IConfiguration configuration)
		{
			ProviderSetting.ApplicationContextProvider = new ApplicationContextProvider();
			ProviderSetting.ExternalConfigurationProvider = new ConfigurationProvider(configuration);
			ProviderSetting.BackgroundJobClientProvider = new BackgroundJobClientProvider();
			// The database context follows the tenant's connection string set on the current flow.
			MimerexContext.DbContextProvider = new AsyncDbContextProvider(DatabaseConfig.GetConnectionString);

			InitLibrary(services);
		}

		/// <summary>
		/// Starts the core library on the host's container (008's LibraryLifecycle).
		/// </summary>
		static partial void InitLibrary(IServiceProvider services);

		/// <summary>
		/// The id of the current tenant's system person (008's Person.GetSystem).
		/// </summary>
		static partial void GetSystemPersonId(ref int personId);

		public static void InitTenant(string organizationName)
		{
			organization.Value = organizationName;
		}

		private class ApplicationContextProvider : IApplicationContextProvider
		{
			public string GetApplicationName()
			{
				return "MIMEREX Service";
			}

			// The service acts as the tenant's system person.
			public int GetCurrentPersonId()
			{
				int personId = 0;
				GetSystemPersonId(ref personId);
				return personId;
			}

			public string GetUserIPAddress()
			{
				return string.Empty;
			}

			public string GetUserComputerName()
			{
				return Environment.MachineName;
			}

			public string GetDatabaseName()
			{
				return new Microsoft.Data.SqlClient.SqlConnectionStringBuilder(DatabaseConfig.GetConnectionString() ?? string.Empty).InitialCatalog;
			}

			public string GetOrganization()
			{
				return organization.Value ?? string.Empty;
			}

			public string GetConnectionString()
			{
				return DatabaseConfig.GetConnectionString();
			}
		}

		private class BackgroundJobClientProvider : IBackgroundJobClientProvider
		{
			public Func<IBackgroundJobClient> GetProvider()
			{
				return MimerexBackgroundJob.MimerexBackgroundJobClientFactory.Invoke(DatabaseConfig.GetConnectionString());
			}
		}

		private class ConfigurationProvider : IExternalConfiguration
		{
			private readonly IConfiguration configuration;
			public ConfigurationProvider(IConfiguration configuration) { this.configuration = configuration; }

			public string this[string key] { get => configuration[key]; set => configuration[key] = value; }
		}
	}
}
