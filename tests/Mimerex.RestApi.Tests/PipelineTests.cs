/*
 * Sends real HTTP requests through the REST API's request pipeline, using the client of a shared
 * RestApiHost fixture. It checks authentication challenges, the anonymous document route and the
 * echo of a subscription validation token.
 */
using Xunit;
using System.Net;

namespace Mimerex.RestApi.Tests;

public class PipelineTests : IClassFixture<RestApiHost>
{
    private readonly HttpClient client;

    public PipelineTests(RestApiHost host)
    {
        client = host.Client;
    }

    [Fact]
    public async Task ProtectedRouteRefusesAnAnonymousCall()
    {
        // No Authorization header: the answer is 401 with a Basic challenge in WWW-Authenticate.
        var response = await client.GetAsync("/v1/Licenses");

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        Assert.Contains(response.Headers.WwwAuthenticate, h => h.Scheme == "Basic");
    }

    [Fact]
    public async Task ProtectedRouteRefusesAMalformedBasicHeader()
    {
        var request = new HttpRequestMessage(HttpMethod.Get, "/v1/Licenses");
        // A Basic header with a malformed credential must still answer 401.
        request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", "bm90LWJhc2U2NA==!");

        var response = await client.SendAsync(request);

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
    }

    [Fact]
    public async Task DocumentIsServedAnonymously()
    {
        var response = await client.GetAsync("/v1/doc/MimerexRestApi.yaml");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("application/x-yaml", response.Content.Headers.ContentType?.MediaType);
        // The served document must contain the knowledgeBase path.
        Assert.Contains("/v1/knowledgeBase:", await response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Microsoft Graph checks a new mail subscription (007 registers them) by posting a validation
    /// token, which must come back as plain text.
    /// </summary>
    [Fact]
    public async Task GraphSubscriptionHandshakeEchoesTheValidationToken()
    {
        // The token is percent-encoded in the query, and the body must be the decoded text: %3A
        // comes back as a colon and %20 as a space.
        var response = await client.PostAsync("/v1/msGraphSubscriptions/notify?validationToken=Validation%3A%20token%201", null);

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("text/plain", response.Content.Headers.ContentType?.MediaType);
        Assert.Equal("Validation: token 1", await response.Content.ReadAsStringAsync());
    }
}
