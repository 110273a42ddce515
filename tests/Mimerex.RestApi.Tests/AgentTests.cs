using Xunit;
using System.Net;

namespace Mimerex.RestApi.Tests;

public class AgentTests : IClassFixture<RestApiHost>
{
    private readonly HttpClient client;

    public AgentTests(RestApiHost host)
    {
        client = host.Client;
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
