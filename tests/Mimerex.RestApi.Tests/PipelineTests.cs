using Xunit;
using System.Net;
using System.Net.Sockets;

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

    /// <summary>
    /// The document's title is a database property, so this needs the database (the SQL Server
    /// stand-in on 127.0.0.1:1433 with the product's schema).
    /// </summary>
    [SkippableFact]
    public async Task DocumentIsServedAnonymously()
    {
        Skip.IfNot(DatabaseAnswers(), "no SQL Server on 127.0.0.1:1433");

        var response = await client.GetAsync("/v1/doc/MimerexRestApi.yaml");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("application/x-yaml", response.Content.Headers.ContentType?.MediaType);
        Assert.Contains("/v1/knowledgeBase:", await response.Content.ReadAsStringAsync());
    }

    private static bool DatabaseAnswers()
    {
        try
        {
            using var socket = new TcpClient();
            socket.Connect(IPAddress.Loopback, 1433);
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }
}
