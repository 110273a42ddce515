/*
 * Builds a telemetry report and posts it as JSON to the configured telemetry URL. It returns
 * quietly when no URL is set, and logs an error and returns when no organization name is found.
 * The name comes from the current tenant in multitenant mode and from the activation key
 * otherwise. The report combines that name, the database name from an opened DB scope, the
 * assembly version, the UTC time and the entries from the common telemetry service; a failed HTTP
 * status is logged, not thrown.
 */
using Mimerex.API.Common.Service;
using Mimerex.Context.DB;
using Mimerex.Service.Models.Common.Telemetry;
using Mimerex.Service.MultiTenneny;
using Mimerex.Service.Providers;
using Mimerex.Service.ServicesAccess;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;

namespace Mimerex.Service.Services.Implementation;

internal class TelemetryService(
    ILogger<TelemetryService> logger,
    IDbContext dbContext,
    IHttpClientFactory httpClientFactory,
    IVersionProvider versionProvider,
    IPropertyService propertyService,
    IMimerexTenantService tenantService,
    IActivationKeyService activationService,
    API.Common.Service.ITelemetryService telemetryService) : ServiceBase(logger), ITelemetryService
{
    private IHttpClientFactory httpClientFactory { get; } = httpClientFactory;
    private IVersionProvider versionProvider { get; } = versionProvider;

    public async Task SendTelemetryAsync(CancellationToken cancellationToken)
    {
        var telemetryUrl = propertyService.TelemetryUrl;
        if (string.IsNullOrEmpty(telemetryUrl))
        {
            return;
        }

        // Kept until the method returns; its connection supplies the Database field below.
        using var scope = dbContext.GetScope();
        
        string? customer;
        if (tenantService.IsMultitenantEnabled)
        {
            // A null current tenant leaves customer null, which the check below treats as missing.
            customer = tenantService.GetCurrentTenant()?.Organization;
        }
        else
        {
            customer = activationService.OrganizationName;
        }
        
        if (string.IsNullOrEmpty(customer))
        {
            logger.LogError("Could not load Organization from activation key/tenant table. Skipping.");
            return;
        }

        var validTelemetry = (await telemetryService.GetTelemetryDataAsync(cancellationToken)).ToList();

        var data = new TelemetryModel()
        {
            Customer = customer,
            Database = scope.Connection.Database,
            MimerexVersion = versionProvider.GetExecutingAssemblyVersion(),
            Date = DateTime.UtcNow,
            Data = validTelemetry,
        };
        
        var httpClient = httpClientFactory.CreateClient();
        // The factory returns a new HttpClient on each call, so adding the User-Agent here does
        // not pile up headers across calls.
        httpClient.DefaultRequestHeaders.UserAgent.Add(new System.Net.Http.Headers.ProductInfoHeaderValue("MimerexService", Mimerex.Global.VersionFinder.GetProductVersion(System.Reflection.Assembly.GetExecutingAssembly())));
        
        var request = new HttpRequestMessage
        {
            Content = JsonContent.Create(data),
            Method = HttpMethod.Post,
            RequestUri = new Uri(telemetryUrl)
        };

        var response = await httpClient.SendAsync(request, cancellationToken);

        if (!response.IsSuccessStatusCode)
        {
            logger.LogError("Could not send telemetry data, HTTP error: {StatusCode}", response.StatusCode);
        }
    }
}
