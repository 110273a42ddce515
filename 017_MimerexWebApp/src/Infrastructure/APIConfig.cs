/*
 * Connects the Mimerex API library to the web host. ConfigureMimerexAPI initializes the library
 * and then stores the nested provider implementations on ProviderSetting, and ReleaseAPI disposes
 * the library. Most providers read the current request's host through a new HttpContextAccessor,
 * so the connection string, organization, cache prefix and background job client all follow the
 * host of the active request. Reverse DNS lookups for the caller's computer name go through
 * GetHostNameWithTimeout, which caches each address's result for 15 seconds and falls back to
 * "<unknown>" when the lookup fails.
 */
using System;
using Mimerex.API.Common;
using Mimerex.API.Context;
using Mimerex.API.Setting;
using Mimerex.API.Setting.Hangfire;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using System.Collections.Concurrent;
using static Mimerex.API.Context.ICacheSettingsProvider;
using System.Text.Encodings.Web;
using System.Net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using System.Threading;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Global.Connection;
using Mimerex.API.Utils;

namespace Mimerex.WebApp.Infrastructure
{
	public static class APIConfig
	{
		private const string UnknownHost = "<unknown>";

		public static string GetCachePrefix()
		{
			// Passes an empty configured prefix, so the result is only the tenant part plus an
			// underscore; with multitenancy on, host "Host1" gives "host1_".
			return WebAppCacheSettingsProvider.GetCachePrefix("");
		}

		public static void ConfigureMimerexAPI(IConfiguration configuration)
		{
			// Init runs first, and then each provider is assigned to the static ProviderSetting,
			// where it is shared process-wide by every request.
			LibraryLifecycle.Init();

			ProviderSetting.ApplicationContextProvider = new ApplicationContextProvider();
			ProviderSetting.WebServiceAuthenticationProvider = AzureADHelper.GetApiAuthProvider();
			ProviderSetting.BackgroundJobClientProvider = new BackgroundJobClientProvider();
			ProviderSetting.ExternalConfigurationProvider = new ConfigurationProvider(configuration);
			ProviderSetting.CacheSettingsProvider = new WebAppCacheSettingsProvider(configuration);
			ProviderSetting.CustomAppsClientService = new LocalInvokerClientService();
		}

		public static void ReleaseAPI()
		{
			LibraryLifecycle.DisposeLibrary();
		}


		/// <summary>
		/// Every method reads the ambient HTTP context again on each call, so the answers depend on
		/// the request currently being served.
		/// </summary>
		private class ApplicationContextProvider : IApplicationContextProvider
		{
			public string GetApplicationName()
			{
				return "MIMEREX WebApp";
			}

			public int GetCurrentPersonId()
			{
				return PersonPrincipal.CurrentPersonId;
			}

			public string GetDatabaseName()
			{
				// When no request is active, a null host is passed on to the connection string
				// helper.
				return ConnectionStringHelper.GetDatabaseName(ConnectionStringHelper.GetConnectionString(new HttpContextAccessor()?.HttpContext?.Request.Host.Value));
			}

			public string GetOrganization()
			{
				return Multitenant.GetCurrentOrganizationName(new HttpContextAccessor()?.HttpContext?.Request.Host.Value);
			}

			public string GetUserComputerName()
			{
				var context = new HttpContextAccessor().HttpContext;
				// A null remote IP makes ip.ToString() throw, which lands in the catch; the catch
				// then tries the REMOTE_HOST server variable instead.
				try
				{
					var ip = context?.Connection?.RemoteIpAddress;
					return GetHostNameWithTimeout(ip.ToString());
				}
				catch (Exception)
				{
					return GetHostNameFromServerVariables(context);
				}
			}

			public string GetUserIPAddress()
			{
				var ip = new HttpContextAccessor().HttpContext?.Connection?.RemoteIpAddress;
				// The address is reported without any lookup, and "<unknown>" is returned when the
				// connection has no remote address.
				return ip == null
					? UnknownHost
					: ip.ToString();
			}

			public string GetConnectionString()
			{
				return ConnectionStringHelper.GetConnectionString(new HttpContextAccessor()?.HttpContext?.Request.Host.Value);
			}
		}

		/// <summary>
		/// Resolves REMOTE_HOST through the same cached lookup; a missing feature, a missing
		/// context or any exception yields "&lt;unknown&gt;".
		/// </summary>
		private static string GetHostNameFromServerVariables(HttpContext context)
		{
			try
			{
				var serverVariables = context?.Features.Get<IServerVariablesFeature>();
				if (serverVariables != null)
				{
					var remoteHost = serverVariables["REMOTE_HOST"];
					return GetHostNameWithTimeout(remoteHost);
				}
			}
			catch (Exception) { }

			return UnknownHost;
		}


		/// <summary>
		/// Blocks the caller for at most timeoutMilliseconds (1500 by default) per uncached lookup.
		/// The result, including the "&lt;unknown&gt;" fallback after a timeout or failure, is
		/// cached under "IpToHost_" plus the address for 15 seconds, so a failed address is not
		/// queried again within that window.
		/// </summary>
		private static string GetHostNameWithTimeout(string ipAddress, int timeoutMilliseconds = 1500)
		{
			if (string.IsNullOrEmpty(ipAddress))
			{
				return UnknownHost;
			}

			const string unknownHostName = "<unknown>";
			const string keyPrefix = "IpToHost_";

			string KeyFactory(string ip) => keyPrefix + ip;

			var cacheItem = CacheUtil.GetOrCreateCachedItem<string>(
				KeyFactory(ipAddress),
				() =>
				{
					try
					{
						// The token source cancels when the timeout expires; the cancellation
						// surfaces as an exception from GetResult and is turned into the unknown
						// name.
						using var cts = new CancellationTokenSource(timeoutMilliseconds);
						var ipHostEntry = Dns
							.GetHostEntryAsync(ipAddress, cts.Token)
							.GetAwaiter()
							.GetResult();
						return ipHostEntry?.HostName ?? unknownHostName;
					}
					catch (Exception)
					{
						return unknownHostName;
					}
				},
				TimeSpan.FromSeconds(15),
				CacheUtil.SpecialCacheFlags.AllowInDisabledCache);

			return cacheItem;
		}

		private class WebAppCacheSettingsProvider : ICacheSettingsProvider
		{
			private readonly IConfiguration configuration;
			public WebAppCacheSettingsProvider(IConfiguration configuration) { this.configuration = configuration; }

			private const string NoContext = "NoContext";
			private const string SingleTenant = "SingleTenant";

			public CacheMode GetCacheMode()
			{
				// A missing or empty CacheMode disables caching; a value that is not a CacheMode
				// member makes Enum.Parse throw.
				var configValue = configuration["CacheMode"];
				return string.IsNullOrEmpty(configValue)
					? CacheMode.Disabled
					: Enum.Parse<CacheMode>(configValue);
			}

			public string GetCachePrefix()
			{
				var configuredPrefix = configuration["CachePrefix"] ?? string.Empty;
				return GetCachePrefix(configuredPrefix);
			}

			/// <summary>
			/// The result is the configured prefix, then the tenant part, then "_". With
			/// multitenancy on, the tenant part is the lower-cased host, or "NoContext" outside a
			/// request; otherwise it is "SingleTenant". For example, prefix "P" with host "Host1"
			/// gives "Phost1_".
			/// </summary>
			public static string GetCachePrefix(string configuredPrefix)
			{
				string realOrgPrefix = Multitenant.IsEnabled
					? new HttpContextAccessor()?.HttpContext?.Request.Host.Value.ToLower() ?? NoContext
					: SingleTenant;

				return configuredPrefix + realOrgPrefix + "_";
			}

			public string GetRedisConnectionString()
			{
				return configuration.GetConnectionString("RedisCache");
			}

			public string GetStorageConnectionString()
			{
				return configuration.GetConnectionString("StorageCache");
			}
		}

		private class BackgroundJobClientProvider : IBackgroundJobClientProvider
		{
			/// <summary>
			/// Keeps one client factory per lower-cased host. The first call for a host builds the
			/// factory from that host's connection string, and later calls reuse it; concurrent
			/// first calls may run the builder more than once, but only one result is kept.
			/// </summary>
			public Func<Hangfire.IBackgroundJobClient> GetProvider()
			{
				var domain = new HttpContextAccessor()?.HttpContext?.Request.Host.Value.ToLower();

				if (domain == null)
				{
					throw new UnknownTenantException("Http context is not available");
				}

				return ClientMap.GetOrAdd(
					domain,
					d => MimerexBackgroundJob.MimerexBackgroundJobClientFactory.Invoke(
						ConnectionStringHelper.GetConnectionString(domain)));
			}

			/// <summary>
			/// The map is static, so it is shared by all provider instances, and this code never
			/// removes entries from it.
			/// </summary>
			private static readonly ConcurrentDictionary<string, Func<Hangfire.IBackgroundJobClient>> ClientMap = new();
		}

		private class ConfigurationProvider : IExternalConfiguration
		{
			private readonly IConfiguration configuration;
			public ConfigurationProvider(IConfiguration configuration) { this.configuration = configuration; }

			public string this[string key] { get => configuration[key]; set => configuration[key] = value; }
		}
	}
}
