/*
 * Reads a URL from a DNS TXT record, downloads a JSON list of named endpoints from it, and writes
 * each recognised absolute URL into the matching string property of IPropertyService.
 * RunAutodiscovery runs the steps in order. DownloadEndpoints resolves the source through
 * GetAutodiscoveryUrl, then fetches and parses the JSON. ProcessEndpoints maps each entry by name
 * to a property through the static SynchonizeDefinition table. The DNS lookup and the download
 * share the caller's token plus a 60-second timeout, while between entries only the caller's token
 * is checked.
 */
using System.Diagnostics;
using System.Reflection;
using System.Linq.Expressions;
using DnsClient;
using Mimerex.Global;
using Mimerex.Service.Services.Interfaces;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Mimerex.Service.Services
{
	public class EndpointsDiscoveryService : ServiceBase, IEndpointsDiscoveryService
	{
		private readonly IPropertyService propertyService;
		private readonly IHttpClientFactory httpClientFactory;
		private readonly IDnsQuery dnsQuery;

		private const int DownloadTimeoutMiliseconds = 60_000;
		/// <summary>
		/// Maps JSON endpoint names to IPropertyService properties. Each constructor checks its
		/// lambda during type initialisation, so a bad entry fails when the class is first used
		/// rather than partway through a sync.
		/// </summary>
		private static readonly SynchronizedProperty[] SynchonizeDefinition =
		[
			new SynchronizedProperty("SwLibWs", p => p.SwLib_WebService_Url),
			new SynchronizedProperty("SwLibJsonLibrary", p => p.SwLib_Url),
			new SynchronizedProperty("ContextHelpUrl", p => p.ContextHelpUrl),
			new SynchronizedProperty("AddinWebUrl", p => p.AddinWebUrl),
			new SynchronizedProperty("TeamsAddinStoreUrl", p => p.TeamsAddinStoreUrl),
			new SynchronizedProperty("Telemetry", p => p.TelemetryUrl),
		];

		public EndpointsDiscoveryService(
			ILogger<EndpointsDiscoveryService> logger,
			IPropertyService propertyService,
			IHttpClientFactory httpClientFactory,
			IDnsQuery dnsQuery)
			: base(logger)
		{
			this.propertyService = propertyService;
			this.httpClientFactory = httpClientFactory;
			this.dnsQuery = dnsQuery;
		}

		public async Task RunAutodiscovery(CancellationToken cancellationToken)
		{
			var downloadedEndpoints = await DownloadEndpoints(cancellationToken);
			// If cancellation arrived during the download, the run stops here with no property
			// written.
			cancellationToken.ThrowIfCancellationRequested();
			ProcessEndpoints(downloadedEndpoints, cancellationToken);
		}

		private void ProcessEndpoints(IEnumerable<EndpointJsonModel> downloadedEndpoints, CancellationToken cancellationToken)
		{
			foreach (var endpoint in downloadedEndpoints)
			{
				cancellationToken.ThrowIfCancellationRequested();

				// Names are matched case-sensitively, and entries with no match are skipped
				// silently. When the JSON repeats a name, each occurrence is processed in turn, so
				// the last valid one wins.
				var synchronizedProperty = SynchonizeDefinition.FirstOrDefault(p => p.JsonName.Equals(endpoint.Name, StringComparison.Ordinal));
				if (synchronizedProperty is not null)
				{
					// A relative or malformed URL leaves the property unchanged.
					if (!Uri.TryCreate(endpoint.Url, UriKind.Absolute, out var _))
					{
						logger.LogWarning("Update of {propertyName} is skipped, because it is not absolute URI.", synchronizedProperty.JsonName);
						continue;
					}
					var property = synchronizedProperty.Property;
					var oldValue = property.GetValue(propertyService) as string;
					// The ordinal comparison avoids a needless write. A null old value never
					// equals the validated, non-null URL, so it is always replaced.
					if (string.Equals(oldValue, endpoint.Url, StringComparison.Ordinal))
					{
						logger.LogInformation("Property {propertyName} is up to date.", synchronizedProperty.JsonName);
						continue;
					}
					property.SetValue(propertyService, endpoint.Url);
					logger.LogWarning("Property {propertyName} is updated from \"{oldValue}\" to \"{newValue}\".", synchronizedProperty.JsonName, oldValue, endpoint.Url);
				}
			}
		}

		private async Task<IEnumerable<EndpointJsonModel>> DownloadEndpoints(CancellationToken cancellationToken)
		{
			// The countdown starts here, so the DNS query and the HTTP download share one
			// 60-second budget. The linked token fires on whichever comes first: the caller's
			// cancellation or the timeout.
			using var timeoutTokenSource = new CancellationTokenSource(DownloadTimeoutMiliseconds);
			using var combinedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutTokenSource.Token);

			string sourceUrl = await GetAutodiscoveryUrl(combinedTokenSource.Token);
			logger.LogDebug("Downloading Mimerex endpoints collection from \"{sourceUrl}\".", sourceUrl);

			using var httpClient = httpClientFactory.CreateClient();

			httpClient.DefaultRequestHeaders.UserAgent.Add(new System.Net.Http.Headers.ProductInfoHeaderValue("MimerexService", VersionFinder.GetProductVersion(Assembly.GetExecutingAssembly())));
			string httpResult = await httpClient.GetStringAsync(sourceUrl, combinedTokenSource.Token);
			logger.LogDebug("Downloaded text: {httpResult}", httpResult);

			var jsonRoot = JObject.Parse(httpResult);
			// Only the serviceEndpoints array is read. Newtonsoft's default binding matches each
			// element's fields to Name and Url case-insensitively.
			return jsonRoot["serviceEndpoints"].ToObject<IEnumerable<EndpointJsonModel>>();
		}

		private async Task<string> GetAutodiscoveryUrl(CancellationToken cancellationToken)
		{
			var dnsName = propertyService.EndpointsAutodiscovery_DnsName;
			logger.LogDebug("Autodiscovery DNS name: {dnsName}", dnsName);

			var dnsResponse = await dnsQuery.QueryAsync(dnsName, QueryType.TXT, QueryClass.IN, cancellationToken);

			var results = dnsResponse.Answers.TxtRecords().SelectMany(r => r.Text);
			logger.LogDebug("Autodiscovery DNS results: \"{dnsResults}\"", String.Join(", ", results));

			// First throws InvalidOperationException when no string parses as an absolute URI,
			// including when no TXT record comes back, which ends the whole autodiscovery run.
			return results.First(r => Uri.TryCreate(r, UriKind.Absolute, out var _));
		}

		[DebuggerDisplay("{Name}: {Url}")]
		private class EndpointJsonModel
		{
			public string Name { get; set; }
			public string Url { get; set; }
		}

		private class SynchronizedProperty
		{
			public SynchronizedProperty(string jsonName, Expression<Func<IPropertyService, string>> propertyDefinition)
			{
				JsonName = jsonName;
				Property = GetPropertyInfo(propertyDefinition);
			}

			public string JsonName { get; }
			public PropertyInfo Property { get; }

			private PropertyInfo GetPropertyInfo(Expression<Func<IPropertyService, string>> propertyDefinition)
			{
				// The lambda body must be a plain member access such as p => p.X.
				var body = propertyDefinition.Body as MemberExpression ?? throw new InvalidOperationException($"Definition of {JsonName} should be property.");
				var info = body.Member as PropertyInfo;
				// ProcessEndpoints calls GetValue and SetValue on this property with the service
				// instance, so it must be a readable, writable string property declared on
				// IPropertyService itself.
				if (info == null || info.DeclaringType != typeof(IPropertyService) || info.PropertyType != typeof(string) || !info.CanRead || !info.CanWrite)
				{
					throw new InvalidOperationException($"Definition of {JsonName} should be string property declared in type {nameof(IPropertyService)} with setter and getter.");
				}
				return info;
			}
		}
	}
}
