using System.Net.Http.Headers;
using System.Text;
using Mimerex.API.AI;
using Mimerex.API.Common.Model.ExternalServices;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Services.Common.Interfaces;
using Newtonsoft.Json;

namespace Mimerex.RestApi.Services.Common;

/// <summary>
/// Text read from an image or document by Azure AI Document Intelligence (its read model), with
/// the endpoint and key of the Document Intelligence settings, in two steps as the service runs
/// it: the content is submitted (the answer carries the operation's location), and the result is
/// fetched from that location once the service has read it (until then the answer says "running"
/// and when to ask again).
/// </summary>
public class OcrService : BaseService, IOcrService
{
    private const string AnalyzePath = "documentintelligence/documentModels/prebuilt-read:analyze?api-version=2024-11-30";
    private const string KeyHeader = "Ocp-Apim-Subscription-Key";

    private readonly IPropertyRepository propertyRepository;
    private readonly IExternalServiceService externalServiceService;
    private readonly IHttpClientFactory httpClientFactory;

    public OcrService(IPropertyRepository propertyRepository, IExternalServiceService externalServiceService, IHttpClientFactory httpClientFactory)
    {
        this.propertyRepository = propertyRepository;
        this.externalServiceService = externalServiceService;
        this.httpClientFactory = httpClientFactory;
    }

    private string Endpoint => propertyRepository.DocumentIntelligence_EndpointUrl.Value;
    private string Key => propertyRepository.DocumentIntelligence_Key.Value;

    public async Task<OcrResponse> SendToOcr(Ocr ocr, CancellationToken cancellationToken)
    {
        if (string.IsNullOrEmpty(ocr?.ContentBytes))
        {
            throw new BadRequestException("Parameter 'contentBytes' cannot be empty");
        }

        // Enabled, within the day's limit and set up: else nothing leaves this installation.
        if (!DocumentIntelligence.CanBeUsed())
        {
            throw new ForbiddenException("Document Intelligence is not enabled, not set up, or its daily limit is reached.");
        }

        using var request = new HttpRequestMessage(HttpMethod.Post, new Uri(new Uri(Endpoint.TrimEnd('/') + "/"), AnalyzePath))
        {
            Content = new StringContent(JsonConvert.SerializeObject(new { base64Source = ocr.ContentBytes }), Encoding.UTF8, "application/json")
        };
        request.Headers.Add(KeyHeader, Key);

        var response = await httpClientFactory.CreateClient().SendAsync(request, cancellationToken);
        if (response.StatusCode == System.Net.HttpStatusCode.Accepted)
        {
            externalServiceService.UpdateTodayValue(ExternalServiceType.DocumentIntelligence, nameof(DocumentIntelligence), "Ocr", null, 1);
        }

        return new OcrResponse(response.StatusCode, response.Content, HeaderValue(response, "Operation-Location"), RetryAfter(response.Headers.RetryAfter));
    }

    /// <summary>
    /// Only a location under the configured endpoint is asked, so the key goes nowhere else.
    /// </summary>
    public async Task<OcrResponse> GetOcrResult(string operationLocation, CancellationToken cancellationToken)
    {
        if (string.IsNullOrEmpty(Endpoint) || !Uri.TryCreate(operationLocation, UriKind.Absolute, out var location)
            || !location.AbsoluteUri.StartsWith(new Uri(Endpoint).AbsoluteUri.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase))
        {
            throw new BadRequestException("The operation location is not one of the Document Intelligence endpoint.");
        }

        using var request = new HttpRequestMessage(HttpMethod.Get, location);
        request.Headers.Add(KeyHeader, Key);

        var response = await httpClientFactory.CreateClient().SendAsync(request, cancellationToken);
        return new OcrResponse(response.StatusCode, response.Content, retryAfter: RetryAfter(response.Headers.RetryAfter));
    }

    private static string HeaderValue(HttpResponseMessage response, string name)
    {
        return response.Headers.TryGetValues(name, out var values) ? values.FirstOrDefault() : null;
    }

    private static string RetryAfter(RetryConditionHeaderValue retryAfter)
    {
        return retryAfter?.Delta?.TotalSeconds.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? retryAfter?.Date?.ToString("R");
    }
}
