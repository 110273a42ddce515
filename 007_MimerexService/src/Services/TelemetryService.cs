/*
 * Builds a telemetry record for the current customer and posts it as JSON to the URL held in the
 * property service. It returns without sending when that URL is null or empty, or when no
 * organization name is found. In multitenant mode the name comes from the current tenant, and
 * otherwise from the activation key. The record combines the database name, an assembly version,
 * the current UTC time and the rows gathered by the injected API telemetry service. A non-success
 * HTTP status is only logged, while exceptions from the request itself reach the caller.
 */
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Context.DB;
using Mimerex.Service.Models.Common.Telemetry;
using Mimerex.Global;
using Mimerex.Service.Providers.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ITelemetryService = Mimerex.Service.Services.Interfaces.ITelemetryService;

namespace Mimerex.Service.Services;

/// <summary>
/// Service for telemetry data.
/// </summary>
internal class TelemetryService : ServiceBase, ITelemetryService
{
    private readonly IDbContext dbContext;
    private readonly IPropertyService propertyService;
    private readonly IMimerexTenantService tenantService;
    private readonly IActivationKeyService activationService;

    /// <summary>
    /// This is the API-level telemetry service, named in full to keep it apart from this class's
    /// own interface, and it supplies the Data rows.
    /// </summary>
    private readonly API.Common.Service.Interfaces.ITelemetryService telemetryService;

    /// <summary>
    /// Constructor.
    /// </summary>
    public TelemetryService(ILogger<TelemetryService> logger,
        IDbContext dbContext,
        IHttpClientFactory httpClientFactory,
        IVersionProvider versionProvider,
        IPropertyService propertyService,
        IMimerexTenantService tenantService,
        IActivationKeyService activationService,
        API.Common.Service.Interfaces.ITelemetryService telemetryService) : base(logger)
    {
        this.dbContext = dbContext;
        this.httpClientFactory = httpClientFactory;
        this.versionProvider = versionProvider;
        this.propertyService = propertyService;
        this.tenantService = tenantService;
        this.activationService = activationService;
        this.telemetryService = telemetryService;
    }

    /// <summary>
    /// These are private get-only properties rather than fields, but they are set once in the
    /// constructor like the fields above.
    /// </summary>
    private IHttpClientFactory httpClientFactory { get; }
    private IVersionProvider versionProvider { get; }

    /// <inheritdoc/>
    public async Task SendTelemetryAsync(CancellationToken cancellationToken)
    {
        var telemetryUrl = propertyService.TelemetryUrl;
        if (string.IsNullOrEmpty(telemetryUrl))
        {
            return;
        }

        string? customer;
        if (tenantService.IsMultitenantEnabled)
        {
            // A null current tenant gives a null customer here, which the check below turns into
            // an error log and an early return.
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

        string? databaseName;
        // The scope is disposed right after the name is read, and only the string is kept.
        using (var scope = dbContext.GetScope())
        {
            databaseName = scope.Connection.Database;
        }

        // Load API telemetry data
        var data = (await telemetryService.GetTelemetryDataAsync(cancellationToken)).ToList();

        var model = new TelemetryModel()
        {
            Customer = customer,
            Database = databaseName,
            MimerexVersion = versionProvider.GetExecutingAssemblyVersion(),
            Date = DateTime.UtcNow,
            Data = data
        };

        // Send data to telemetry database
        using var client = httpClientFactory.CreateClient();
        // The User-Agent carries the product version found by VersionFinder, while the body's
        // MimerexVersion comes from the version provider, so the two are obtained separately.
        client.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("MimerexService", VersionFinder.GetProductVersion(Assembly.GetExecutingAssembly())));
        // The Uri constructor throws on a malformed URL, so an invalid but non-empty setting ends
        // with an exception rather than the early return above.
        using var request = new HttpRequestMessage()
        {
            Content = JsonContent.Create(model),
            Method = HttpMethod.Post,
            RequestUri = new Uri(telemetryUrl)
        };

        // The cancellation token also cancels the HTTP call, and network failures throw from here.
        using var response = await client.SendAsync(request, cancellationToken);
        if (!response.IsSuccessStatusCode)
        {
            // The doubled braces leave a literal {StatusCode} placeholder in the message template,
            // which the logger fills from response.StatusCode, and nothing is retried.
            logger.LogError($"Could not send telemetry data, HTTP error: {{StatusCode}}", response.StatusCode);
        }
    }
}
