using System.Net;
using System.Net.Sockets;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Xunit;

namespace Mimerex.Snmp.Tests;

/// <summary>
/// The scan task through the scanner's own wiring, against snmpd on 127.0.0.1 and the REST API
/// (019) built and started on a fresh database.
/// </summary>
[Collection("snmpd")]
public class ScanTests(SnmpdFixture snmpd)
{
    private const string Login = "snmp-scanner";
    private const string Password = "scanner secret";

    /// <summary>
    /// The scanner signed in with an app account reaches the built REST API on a fresh database:
    /// no licence key is ever accepted, so the module check refuses its calls, and the device is
    /// read but not saved.
    /// </summary>
    [SkippableFact]
    public async Task The_scanners_calls_reach_the_built_rest_api_and_meet_its_module_check()
    {
        Skip.If(snmpd.SkipReason != null, snmpd.SkipReason);
        using var api = new Mimerex.RestApi.Tests.RestApiHost();
        Mimerex.RestApi.Tests.AppAccount.Create(api.ConnectionString, Login, Password);
        using var scanner = new ScannerHost(api.Client.BaseAddress!.ToString().TrimEnd('/'), Login, Password);

        await scanner.RunScanTask();

        Assert.Contains(scanner.Logs, l => l.Contains($"read as UnknownDevice (object type unknown): host name {SnmpdFixture.SysName}"));
        Assert.Contains(scanner.Logs, l => l.StartsWith("Error") && l.Contains("Device 127.0.0.1 is not saved: object types or property kinds could not be loaded"));
        // The same call with the scanner's account: signed in, then refused by the module check.
        var request = new HttpRequestMessage(HttpMethod.Get, "/V1/objectTypes?$top=9999");
        request.Headers.Authorization = Mimerex.RestApi.Tests.AppAccount.Header(Login, Password);
        var response = await api.Client.SendAsync(request);
        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
        Assert.Contains("Module SDOrAMEnterpriseApiOrSnmp is not activated.", await response.Content.ReadAsStringAsync());
        Assert.True(scanner.Range.NextRun > DateTime.Now);
    }

    [SkippableFact]
    public async Task Without_the_rest_api_the_device_is_read_and_not_saved()
    {
        Skip.If(snmpd.SkipReason != null, snmpd.SkipReason);
        var closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)closed.LocalEndpoint).Port}";
        closed.Stop();
        using var scanner = new ScannerHost(url);

        await scanner.RunScanTask();

        Assert.Contains(scanner.Logs, l => l.Contains($"read as UnknownDevice (object type unknown): host name {SnmpdFixture.SysName}"));
        Assert.Contains(scanner.Logs, l => l.StartsWith("Error") && l.Contains($"Device 127.0.0.1 is not saved") && l.Contains(url));
        Assert.True(scanner.Range.NextRun > DateTime.Now);
    }
}
