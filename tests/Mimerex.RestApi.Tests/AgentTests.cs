using Xunit;
using Mimerex.Tests.Shared;
using System.Net;

namespace Mimerex.RestApi.Tests;

public class AgentTests : IClassFixture<RestApiHost>
{
    private readonly HttpClient client;
    private readonly RestApiHost host;

    public AgentTests(RestApiHost host)
    {
        this.host = host;
        client = host.Client;
    }

    private int Scalar(string sql, params (string Name, object Value)[] parameters) => Convert.ToInt32(TestSqlServer.Scalar(host.ConnectionString, sql, parameters));

    /// <summary>
    /// A scan posted as the agent posts it (012: scan id, host name, the scan's bytes in base64) for
    /// a pending detection is saved into the loading folder as {scanId}.scan, for the service to
    /// load, and the detection is marked created.
    /// </summary>
    [Fact]
    public async Task AgentScanIsStoredInTheLoadingFolderForThePendingDetection()
    {
        var folder = Path.Combine(Path.GetTempPath(), "mimerex-agent-scans-" + Guid.NewGuid().ToString("N"));
        Scalar("UPDATE dbo.MimerexServiceSettings SET AutoLoadActive = 1, AutoLoadFolder = @folder; SELECT 1", ("@folder", folder));
        int computerId = Scalar("INSERT dbo.tblNode (txtName, Name, lintClassId, IsActive) VALUES (N'pc-7', N'pc-7', 1, 1); SELECT SCOPE_IDENTITY()");
        int scanId = Scalar("INSERT dbo.tblDetect (lintComputerNodeId, lintDetectKindId, dteRqCreated) VALUES (@computer, 1, GETUTCDATE()); SELECT SCOPE_IDENTITY()", ("@computer", computerId));
        // The computer's "last check-in of PC with AA" property kind, with its column of NodeCust as
        // the product's kinds have.
        Scalar(@"ALTER TABLE dbo.NodeCust ADD MimerexAgentLastCheckIn datetime NULL;
            INSERT dbo.tblKind (txtName, intKindCode, KindDataTypeId, ColumnName) VALUES (N'Last check-in of PC with AA', 190, 2, N'MimerexAgentLastCheckIn'); SELECT 1");
        // Requested for the agent (detection method 5).
        Scalar("INSERT dbo.tblDetectOpts (lintDetectId, lintDetectMethodId) VALUES (@scan, 5); SELECT 1", ("@scan", scanId));
        byte[] content = System.Text.Encoding.UTF8.GetBytes("<scan>hardware of pc-7</scan>");

        var response = await client.PostAsync("/v1/agent/scan", new StringContent(
            $"{{\"scanId\":{scanId},\"hostname\":\"pc-7\",\"contentBytes\":\"{Convert.ToBase64String(content)}\"}}", System.Text.Encoding.UTF8, "application/json"));

        Assert.True(response.StatusCode == HttpStatusCode.NoContent, await response.Content.ReadAsStringAsync());
        Assert.Equal(content, File.ReadAllBytes(Path.Combine(folder, $"{scanId}.scan")));
        Assert.Equal(1, Scalar("SELECT COUNT(*) FROM dbo.tblDetect WHERE intDetectId = @id AND dteCreated IS NOT NULL", ("@id", scanId)));
        Directory.Delete(folder, true);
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

    /// <summary>
    /// The scan type the agent's next scan carries is written by the OData model's names: the
    /// declared keys hw and sw.
    /// </summary>
    [Fact]
    public async Task ScanTypesAreNamedByTheirDeclaredKeys()
    {
        AppAccount.Create(host.ConnectionString, "agent metadata", "secret");
        var request = new HttpRequestMessage(HttpMethod.Get, "/v1/$metadata");
        request.Headers.Authorization = AppAccount.Header("agent metadata", "secret");
        var response = await client.SendAsync(request);
        var metadata = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, metadata);

        var scanType = metadata[metadata.IndexOf("<EnumType Name=\"ScanType\"")..];
        Assert.Contains("<Member Name=\"hw\" Value=\"1\"", scanType[..scanType.IndexOf("</EnumType>")]);
    }
}
