/*
 * Downloads each active directory user's profile photo from Microsoft Graph and stores it on the
 * person record together with its ETag and a hash. SynchronizePortraitsAsync returns early unless
 * directory login and the portrait feature are both on. It then walks every tenant flagged for
 * portraits, and each tenant's active users one by one, through one HttpClient per tenant. The
 * stored ETag is sent as a conditional header, so unchanged photos come back as 304 and are
 * skipped. An exception while processing one person ends that tenant's run and is logged to the
 * tenant diagnostics log before the next tenant starts.
 */
using static Mimerex.API.Common.MSEntraTenant;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Context;
using Mimerex.API.Setting;
using Mimerex.Global;
using Mimerex.Service.Repository.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Utils;
using Microsoft.Extensions.DependencyInjection;
using System.Net;
using System.Net.Http.Headers;
using System.Reflection;
using static Mimerex.API.Context.IWebServiceAuthenticationProvider;
using IPersonService = Mimerex.Service.Services.Interfaces.IPersonService;

namespace Mimerex.Service.Services;

/// <summary>
/// Service which is responsible for synchronize person's
/// portrait with Azure AD.
/// </summary>
internal class AzurePortraitSyncService : ServiceBase, IAzurePortraitSyncService
{
    private readonly IPropertyService propertyService;
    private readonly IHttpClientFactory httpClientFactory;
    private readonly IAzureAdService azureAdService;
    private readonly IPersonRepository personRepository;
    private readonly IPersonService personService;
    private readonly ITenantDiagnosticsLogService tenantDiagnosticsLogService;
    private readonly IMSEntraTenantService mSEntraTenantService;

    /// <summary>
    /// Service which is responsible for synchronize person's
    /// portrait with Azure AD.
    /// </summary>
    public AzurePortraitSyncService(ILogger<AzurePortraitSyncService> logger, IPropertyService propertyService,
        IHttpClientFactory httpClientFactory, IAzureAdService azureAdService, IPersonRepository personRepository, IPersonService personService, ITenantDiagnosticsLogService tenantDiagnosticsLogService,
        IMSEntraTenantService mSEntraTenantService) : base(logger)
    {
        this.propertyService = propertyService;
        this.httpClientFactory = httpClientFactory;
        this.azureAdService = azureAdService;
        this.personRepository = personRepository;
        this.personService = personService;
        this.tenantDiagnosticsLogService = tenantDiagnosticsLogService;
        this.mSEntraTenantService = mSEntraTenantService;
    }

    /// <inheritdoc/>
    public async Task SynchronizePortraitsAsync(CancellationToken cancellationToken)
    {
        if (!IsSynchronizationActive())
        {
            return;
        }

        logger.LogTrace("Portrait synchronization started");

        // Deferred query that keeps only tenants whose UserPortraits flag is set. Tenants without
        // the flag are never contacted.
        var tenants = mSEntraTenantService.GetAll()
            .Where(t => t.UserPortraits);

        foreach (var tenant in tenants)
        {
            try
            {
                // This check sits inside the try, so an OperationCanceledException is caught and
                // logged like any other error. The loop then moves on to the next tenant, which
                // throws and logs again.
                cancellationToken.ThrowIfCancellationRequested();
                await SyncTenantAsync(tenant, cancellationToken);
            }
            catch (Exception ex)
            {
                tenantDiagnosticsLogService.GetDiagnosticsLogger().Warn(ex, "Error during portrait synchronization of tenant {Name}", tenant.Name);
            }
        }
    }

    private async Task SyncTenantAsync(API.Common.Model.Database.AzureAdTenant tenant, CancellationToken cancellationToken)
    {
        logger.LogTrace("Syncing portraits from tenant {Name}", tenant.Name);

        // One client is shared by all persons of the tenant and disposed when the tenant is done.
        // The default headers set below therefore apply to every photo request for this tenant.
        // Authorization is added per request instead.
        using var httpClient = httpClientFactory.CreateClient();

        // Marks these background calls as low priority for Graph throttling.
        httpClient.DefaultRequestHeaders.Add("x-ms-throttle-priority", "Low");
        httpClient.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("MimerexService", VersionFinder.GetProductVersion(Assembly.GetExecutingAssembly())));

        // Filters by the tenant's database id, while the requests below use tenant.AzureTenantId.
        var personsToSync = await personRepository.GetActiveMsEntraUsersAsync(cancellationToken, tenant.id);

        foreach (var person in personsToSync)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await ProcessOnePersonAsync(person, tenant.AzureTenantId, httpClient, cancellationToken);
        }
    }

    private async Task ProcessOnePersonAsync(API.Common.Model.Database.tPerson person, string azureTenantId, HttpClient httpClient, CancellationToken cancellationToken)
    {
        // A null person, or one without an object id, is skipped before any request or token is
        // made.
        if (string.IsNullOrWhiteSpace(person?.AzureAdObjectId))
        {
            return;
        }

        var request = new HttpRequestMessage
        {
            RequestUri = new Uri($"https://graph.microsoft.com/v1.0/users/{person.AzureAdObjectId}/photo/$value"),
            Method = HttpMethod.Get
        };

        // A token for the Graph default scope is fetched for every person, under the portrait
        // synchronization application type and this tenant's directory id.
        AddAuthorization(request, azureTenantId);

        // When a tag from an earlier run is stored, Graph answers 304 without a body if the photo
        // is unchanged. An empty stored tag sends no header and forces a full download.
        if (!string.IsNullOrEmpty(person.PersonPortraitETag))
        {
            request.Headers.Add("If-None-Match", person.PersonPortraitETag);
        }

        var response = await httpClient.SendAsync(request, cancellationToken);

        if (response.StatusCode == HttpStatusCode.NotModified)
        {
            return;
        }

        if (response.IsSuccessStatusCode)
        {
            // Photo bytes, the hash computed by the person service and the new tag are written
            // together. This keeps the three stored values consistent for the next run.
            var portraitBytes = await response.Content.ReadAsByteArrayAsync(cancellationToken);
            var hash = personService.CalculatePortraitHash(portraitBytes);
            // A response without an ETag stores an empty string. Because of the check above, the
            // next run then downloads this photo again.
            var eTag = response.Headers.ETag?.Tag ?? string.Empty;

            await personRepository.UpdatePortraitDataAsync(person.iPersonId, portraitBytes, eTag, hash, cancellationToken);
        }
        else
        {
            // Any other status, for example a 404, is logged at information level and leaves the
            // stored portrait untouched.
            logger.LogInformation("Error during portrait synchronization. Graph API call ended with code {code} and text {text}", (int)response.StatusCode, await response.Content.ReadAsStringAsync());
        }
    }

    private void AddAuthorization(HttpRequestMessage request, string azureTenantId)
    {
        var authorization = ProviderSetting.WebServiceAuthenticationProvider.GetAuthorizationHeaderValue("https://graph.microsoft.com/.default", ApplicationType.UserPortraitSynchronization, azureTenantId);
        request.Headers.Add("Authorization", authorization);
    }

    /// <inheritdoc/>
    public bool IsSynchronizationActive() => azureAdService.ShouldUseAADLogin() && mSEntraTenantService.IsFeatureEnabled(Feature.UserPortraits);
}
