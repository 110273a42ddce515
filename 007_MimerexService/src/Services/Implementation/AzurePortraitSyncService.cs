/*
 * Copies user profile photos from Microsoft Graph onto active person records for every tenant that
 * has portraits switched on. SynchronizePortraitsAsync checks the feature gate, then runs
 * SyncTenant once for each qualifying tenant, catching and logging any error so that one tenant's
 * failure does not stop the rest. SyncTenant builds one HttpClient for the tenant and passes it to
 * ProcessOnePersonAsync for each person. ProcessOnePersonAsync sends a conditional GET using the
 * stored ETag and saves the photo bytes, hash and new ETag only when Graph returns changed
 * content.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Reflection;
using Mimerex.API.Common.MSEntraTenant;
using Mimerex.API.Common.Service;
using Mimerex.API.Setting;
using Mimerex.Global;
using Mimerex.Service.Repository;

namespace Mimerex.Service.Services.Implementation
{
    internal class AzurePortraitSyncService : ServiceBase, IAzurePortraitSyncService
    {
        private readonly IPropertyService                 propertyService;
        private readonly IHttpClientFactory               httpClientFactory;
        private readonly IAzureAdService                  azureAdService;
        private readonly IPersonRepository                personRepository;
        private readonly IPersonService                   personService;
        private readonly ITenantDiagnosticsLogService     tenantDiagnosticsLogService;
        private readonly IMSEntraTenantService            mSEntraTenantService;


        public AzurePortraitSyncService(
            ILogger<AzurePortraitSyncService> logger, 
            IPropertyService propertyService,
            IHttpClientFactory httpClientFactory,
            IAzureAdService azureAdService,
            IPersonRepository personRepository,
            IPersonService personService,
            ITenantDiagnosticsLogService tenantDiagnosticsLogService,
            IMSEntraTenantService mSEntraTenantService
        ) : base(logger)
        {
            this.propertyService = propertyService;
            this.httpClientFactory = httpClientFactory;
            this.azureAdService = azureAdService;
            this.personRepository = personRepository;
            this.personService = personService;
            this.tenantDiagnosticsLogService = tenantDiagnosticsLogService;
            this.mSEntraTenantService = mSEntraTenantService;
        }

        public async Task SynchronizePortraitsAsync(CancellationToken cancellationToken)
        {
            // Both the Entra login mode and the UserPortrait feature must be on; otherwise the run
            // ends with nothing logged.
            if (!IsSynchronizationActive())
            {
                return;
            }

            logger.LogTrace("Portrait synchronization started");

            // Only tenants whose UserPortraits flag is set are visited.
            var tenants = mSEntraTenantService.GetAll().Where(t => t.UserPortraits);
            foreach (var tenant in tenants)
            {
                try
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    await SyncTenant(cancellationToken, tenant);
                }
                catch (Exception ex)
                {
                    // Errors go to the tenant diagnostics log instead of being rethrown, so the
                    // loop moves on to the next tenant.
                    tenantDiagnosticsLogService.GetDiagnosticsLogger().Warn(ex, "Error during portrait synchronization of tenant {Name}", tenant.Name);
                }
            }
        }

        private async Task SyncTenant(CancellationToken cancellationToken, Mimerex.API.Common.Model.Database.AzureAdTenant tenant)
        {
            logger.LogTrace("Syncing portraits from tenant {Name}", tenant.Name);

            // One client is shared by all persons of this tenant, so the default headers below are
            // set once and apply to every photo request.
            using (HttpClient httpClient = httpClientFactory.CreateClient())
            {
                // Asks Graph to treat these background calls as low priority when throttling.
                httpClient.DefaultRequestHeaders.Add("x-ms-throttle-priority", "Low");
                httpClient.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("MimerexService", VersionFinder.GetProductVersion(Assembly.GetExecutingAssembly())));

                // The tenant's database id selects the persons, while AzureTenantId is the value
                // the Graph authorization needs.
                var persons = await personRepository.GetActiveMsEntraUsersAsync(cancellationToken, tenant.id);
                foreach (var person in persons)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    await ProcessOnePersonAsync(person, tenant.AzureTenantId, httpClient, cancellationToken);
                }
            }
        }

        private async Task ProcessOnePersonAsync(API.Common.Model.Database.tPerson person, string azureTenantId, HttpClient httpClient, CancellationToken cancellationToken)
        {
            // Persons without an Entra object id cannot be looked up in Graph and are skipped; a
            // null person is skipped the same way.
            if (string.IsNullOrWhiteSpace(person?.AzureAdObjectId))
            {
                return;
            }

            var request = new HttpRequestMessage
            {
                RequestUri = new Uri("https://graph.microsoft.com/v1.0/users/" + person.AzureAdObjectId + "/photo/$value"),
                Method = HttpMethod.Get
            };

            // The authorization header is computed for every request, so one is built per person,
            // scoped to Graph's .default permissions for this tenant.
            AddAuthorization(request, azureTenantId);

            // With a stored ETag the request is conditional: if the photo has not changed, Graph
            // answers 304 and sends no image bytes.
            if (!string.IsNullOrEmpty(person.PersonPortraitETag))
            {
                request.Headers.Add("If-None-Match", person.PersonPortraitETag);
            }

            HttpResponseMessage response = await httpClient.SendAsync(request, cancellationToken);
            // 304 means the stored portrait is current, so nothing is written.
            if (response.StatusCode == HttpStatusCode.NotModified)
            {
                return;
            }

            if (response.IsSuccessStatusCode)
            {
                var portraitData = await response.Content.ReadAsByteArrayAsync(cancellationToken);
                var portraitHash = personService.CalculatePortraitHash(portraitData);
                // A response without an ETag stores an empty string, so the next run sends no
                // If-None-Match and downloads the photo again.
                var etag         = response.Headers.ETag?.Tag ?? string.Empty;
                // Bytes, hash and ETag are written in one call, keeping the stored ETag paired
                // with the picture it describes.
                await personRepository.UpdatePortraitDataAsync(person.iPersonId, portraitData, etag, portraitHash, cancellationToken);
            }
            else
            {
                // Any other status, for example 404, is only logged at information level, and the
                // person's stored portrait stays as it was.
                logger.LogInformation("Error during portrait synchronization. Graph API call ended with code {code} and text {text}", (int)response.StatusCode, await response.Content.ReadAsStringAsync());
            }
        }

        private void AddAuthorization(HttpRequestMessage request, string azureTenantId)
        {
            // Requests an app-only (Service) credential for the given tenant; the .default scope
            // covers whatever Graph permissions the app registration holds.
            var authorization = ProviderSetting.WebServiceAuthenticationProvider.GetAuthorizationHeaderValue("https://graph.microsoft.com/.default", Mimerex.API.Context.IWebServiceAuthenticationProvider.ApplicationType.Service, azureTenantId);
            request.Headers.Add("Authorization", authorization);
        }

        public bool IsSynchronizationActive()
        {
            return azureAdService.ShouldUseAADLogin() && mSEntraTenantService.IsFeatureEnabled(Feature.UserPortrait);
        }
    }
}
