/*
 * Refreshes endpoint URLs held in the property service from a published list. RunAutodiscovery
 * first finds the list's location in a DNS TXT record, then downloads and parses the JSON, with
 * both steps sharing one 60-second timeout. It then walks the entries and writes each known,
 * absolute and changed URL into the matching property through reflection. The static
 * SynchonizeDefinition table maps JSON entry names to string properties of IPropertyService and is
 * checked once, when the class is first initialized.
 */
using System.Diagnostics;
using System.Linq.Expressions;
using System.Net.Http.Headers;
using System.Reflection;
using Mimerex.Global;
using DnsClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Mimerex.Service.Services.Implementation
{
    public class EndpointsDiscoveryService : ServiceBase, IEndpointsDiscoveryService
    {
        /// <summary>
        /// This limits the DNS lookup and the HTTP download together, not each one separately,
        /// because both run on the same linked token.
        /// </summary>
        private const int DownloadTimeoutMiliseconds = 60000;

        private readonly IPropertyService propertyService;
        private readonly IHttpClientFactory httpClientFactory;
        private readonly IDnsQuery dnsQuery;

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
            IEnumerable<EndpointJsonModel> downloadedEndpoints = await DownloadEndpoints(cancellationToken);

            // The check sits between the two steps, so a cancellation that arrives during the
            // download stops the run before any property is written.
            cancellationToken.ThrowIfCancellationRequested();

            ProcessEndpoints(downloadedEndpoints, cancellationToken);
        }

        private void ProcessEndpoints(IEnumerable<EndpointJsonModel> downloadedEndpoints, CancellationToken cancellationToken)
        {
            // Loop through downloaded endpoints
            foreach (EndpointJsonModel endpoint in downloadedEndpoints)
            {
                // Cancellation is checked for each entry, and properties already updated stay
                // updated when the loop stops partway.
                cancellationToken.ThrowIfCancellationRequested();

                // Find IPropertyService property which has to be updated (by definition SynchonizeDefinition)
                SynchronizedProperty? synchronizedProperty = SynchonizeDefinition.FirstOrDefault(p => p.JsonName.Equals(endpoint.Name, StringComparison.Ordinal));

                // Entry names must match a JsonName exactly and case-sensitively, so unknown
                // entries and entries with a null name end up here.
                if (synchronizedProperty is null)
                {
                    // Synchonized property is not defined
                    continue;
                }

                // A null or relative Url makes TryCreate return false, so the property keeps its
                // current value.
                if (!Uri.TryCreate(endpoint.Url, UriKind.Absolute, out Uri? _))
                {
                    // Skip non-absolute URIs
                    logger.LogWarning("Update of {propertyName} is skipped, because it is not absolute URI.", synchronizedProperty.JsonName);
                    continue;
                }

                // propertyInfo.GetValue returns <object>, but all propertyInfos in SynchonizeDefinition are string properties (see SynchronizedProperty definition for more details)
                PropertyInfo propertyInfo = synchronizedProperty.Property;
                string? oldValue = propertyInfo.GetValue(propertyService) as string;

                // If the same name appears twice in the list, the second entry is compared with
                // the value the first one just wrote, so the last distinct URL wins.
                if (string.Equals(oldValue, endpoint.Url, StringComparison.Ordinal))
                {
                    // Endpoint is up to date - skip it
                    logger.LogInformation("Property {propertyName} is up to date.", synchronizedProperty.JsonName);
                    continue;
                }

                // propertyInfo.SetValue requires <object>, but all propertyInfos in SynchonizeDefinition are string properties (see SynchronizedProperty definition for more details)
                propertyInfo.SetValue(propertyService, endpoint.Url);
                logger.LogWarning("Property {propertyName} is updated from \"{oldValue}\" to \"{newValue}\".", synchronizedProperty.JsonName, oldValue, endpoint.Url);
            }
        }

        private async Task<IEnumerable<EndpointJsonModel>> DownloadEndpoints(CancellationToken cancellationToken)
        {
            using var timeoutTokenSource = new CancellationTokenSource(DownloadTimeoutMiliseconds);
            using var combinedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutTokenSource.Token);

            string sourceUrl = await GetAutodiscoveryUrl(combinedTokenSource.Token);

            logger.LogDebug("Downloading Mimerex endpoints collection from \"{sourceUrl}\".", sourceUrl);

            using HttpClient httpClient = httpClientFactory.CreateClient();

            // Without this line, Cloudflare may return challenge
            httpClient.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("MimerexService", VersionFinder.GetProductVersion(Assembly.GetExecutingAssembly())));

            // GetStringAsync throws for a non-success status code, so the run fails instead of
            // parsing an error body.
            string httpResult = await httpClient.GetStringAsync(sourceUrl, combinedTokenSource.Token);

            logger.LogDebug("Downloaded text: {httpResult}", httpResult);

            // The body must be a JSON object holding a serviceEndpoints array of objects with name
            // and url fields, which Json.NET maps to Name and Url without regard to case. A
            // non-object body makes Parse throw, and a missing serviceEndpoints key fails on the
            // next line.
            JObject resultJson = JObject.Parse(httpResult);

            return resultJson["serviceEndpoints"]!.ToObject<IEnumerable<EndpointJsonModel>>()!;
        }

        private async Task<string> GetAutodiscoveryUrl(CancellationToken cancellationToken)
        {
            var dnsName = propertyService.EndpointsAutodiscovery_DnsName;

            logger.LogDebug("Autodiscovery DNS name: {dnsName}", dnsName);

            // Only TXT records are requested, and answers of any other type in the response are
            // ignored by TxtRecords below.
            IDnsQueryResponse dnsResponse = await dnsQuery.QueryAsync(dnsName, QueryType.TXT, cancellationToken: cancellationToken);

            // Each string of each TXT record becomes a separate candidate, kept in answer order.
            // If no candidate is an absolute URI, First below throws InvalidOperationException and
            // the whole autodiscovery run fails.
            IEnumerable<string> dnsResults = dnsResponse.Answers.TxtRecords().SelectMany(r => r.Text);

            logger.LogDebug("Autodiscovery DNS results: \"{dnsResults}\"", string.Join(", ", dnsResults));

            // DNS response can contain more records ordered by priority (descending). The first one is the best one.
            return dnsResults.First(r
                // TXT response must contain ONLY absolute URI
                => Uri.TryCreate(r, UriKind.Absolute, out Uri? _));
        }

        /// <summary>
        /// Definition of IPropertyService properties, which has to be synchronized with endpoints discovery results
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

        /// <summary>
        /// This is the shape of one serviceEndpoints item. The null! defaults only silence
        /// nullability warnings, so either field can still be null when the JSON leaves it out.
        /// </summary>
        [DebuggerDisplay("{Name}: {Url}")]
        private class EndpointJsonModel
        {
            public string Name { get; set; } = null!;
            public string Url { get; set; } = null!;
        }

        private class SynchronizedProperty
        {
            /// <summary>
            /// JsonName is assigned before GetPropertyInfo runs because that method's error
            /// messages include it.
            /// </summary>
            public SynchronizedProperty(string jsonName, Expression<Func<IPropertyService, string?>> propertyDefinition)
            {
                JsonName = jsonName;
                Property = GetPropertyInfo(propertyDefinition);
            }

            public string JsonName { get; }
            public PropertyInfo Property { get; }

            private PropertyInfo GetPropertyInfo(Expression<Func<IPropertyService, string?>> propertyDefinition)
            {
                // Only a direct member access such as p => p.TelemetryUrl is accepted. A body like
                // p => p.TelemetryUrl ?? string.Empty is not a MemberExpression and throws.
                if (propertyDefinition.Body is not MemberExpression memberExpression)
                {
                    throw new InvalidOperationException($"Definition of {JsonName} should be property.");
                }

                // DeclaringType must equal IPropertyService itself, so a property inherited from
                // another interface is rejected. The read and write checks make sure the GetValue
                // and SetValue calls in ProcessEndpoints can run. Because the definitions are
                // built in a static initializer, a failure here shows up as a type initialization
                // error the first time the service is used.
                if (memberExpression.Member is not PropertyInfo property
                    // Accept only members from IPropertyService
                    || property.DeclaringType != typeof(IPropertyService)
                    // Accept only string property
                    || property.PropertyType != typeof(string)
                    // Accept only property with setter and getter
                    || !property.CanRead || !property.CanWrite)
                {
                    throw new InvalidOperationException($"Definition of {JsonName} should be string property declared in type {nameof(IPropertyService)} with setter and getter.");
                }

                return property;
            }
        }
    }
}
