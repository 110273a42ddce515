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
        var response = await client.GetAsync("/v1/Licenses");

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        Assert.Contains(response.Headers.WwwAuthenticate, h => h.Scheme == "Basic");
    }

    [Fact]
    public async Task ProtectedRouteRefusesAMalformedBasicHeader()
    {
        var request = new HttpRequestMessage(HttpMethod.Get, "/v1/Licenses");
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
        Assert.Contains("/v1/knowledgeBase:", await response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// The agent's job (012 asks when to scan next): no module is activated here, so the Agent
    /// module's check refuses it with 403 after the version check has passed.
    /// </summary>
    [Fact]
    public async Task AgentNextScheduledScanIsRefusedWithoutTheAgentModule()
    {
        var response = await client.PostAsync("/v1/agent/nextScheduledScan",
            new StringContent("{\"AgentVersion\":\"26.4.0\",\"Hostname\":\"pc-1\"}", System.Text.Encoding.UTF8, "application/json"));

        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
        Assert.Contains("activation key", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task AgentNextScheduledScanRefusesAnOldAgent()
    {
        var response = await client.PostAsync("/v1/agent/nextScheduledScan",
            new StringContent("{\"AgentVersion\":\"26.3\",\"Hostname\":\"pc-1\"}", System.Text.Encoding.UTF8, "application/json"));

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
    }
}
