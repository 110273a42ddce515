using System.Net;
using System.Text;
using Xunit;

namespace Mimerex.RestApi.Tests;

/// <summary>
/// The connector callbacks as the other systems post them to the built REST API on a fresh
/// database: no module is ever activated, so each is refused by its module's check.
/// </summary>
public class ConnectorLicenceTests : IClassFixture<RestApiHost>
{
    private readonly HttpClient client;

    public ConnectorLicenceTests(RestApiHost host)
    {
        client = host.Client;
    }

    [Fact]
    public async Task CallbacksAreRefusedWithoutTheirConnectorModule()
    {
        var meraki = await client.PostAsync("/Connectors/CiscoMerakiCallback",
            new StringContent("{\"sharedSecret\":\"s\",\"alertType\":\"APs went down\"}", Encoding.UTF8, "application/json"));
        var jira = await client.PostAsync("/Connectors/JiraCallback/NET-1",
            new StringContent("{\"webhookEvent\":\"comment_created\"}", Encoding.UTF8, "application/json"));

        Assert.Equal(HttpStatusCode.Forbidden, meraki.StatusCode);
        Assert.Contains("Monitoring Connectors module is not activated.", await meraki.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.Forbidden, jira.StatusCode);
        Assert.Contains("DevOps Connectors module is not activated.", await jira.Content.ReadAsStringAsync());
    }
}
