using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Xunit;

namespace Mimerex.Snmp.Tests;

/// <summary>
/// The scan task through the scanner's own wiring, against snmpd on 127.0.0.1 and a REST API
/// stand-in.
/// </summary>
[Collection("snmpd")]
public class ScanTests(SnmpdFixture snmpd)
{
    private const int ExistingId = 500;

    [SkippableFact]
    public async Task A_new_device_is_created_in_the_found_devices_folder_with_what_snmp_gives()
    {
        Skip.If(snmpd.SkipReason != null, snmpd.SkipReason);
        using var api = new FakeRestApi();
        using var scanner = new ScannerHost(api.Url);

        await scanner.RunScanTask();

        var create = api.Requests.Single(r => r.Method == "POST" && r.Url == "/V1/objects");
        var body = JsonNode.Parse(create.Body)!;
        Assert.Equal(FakeRestApi.ComputerTemplateId, (int)body["templateObjectId"]!);
        Assert.Equal(FakeRestApi.FolderId, (int)body["parentObjectId"]!);
        var id = api.Objects.Keys.Single(k => k != ExistingId);
        Assert.Equal(SnmpdFixture.SysName, api.Objects[id]["name"]!.ToString());
        Assert.Equal(SnmpdFixture.SysName, api.Value(id, 3));
        Assert.Equal(SnmpdFixture.SysDescr, api.Value(id, 42));
        Assert.Equal("127.0.0.1", api.Value(id, 62));
        Assert.Equal("Linux", api.Value(id, 152));
        Assert.True(double.Parse(api.Value(id, 147)!) >= 0);
        // One logical processor per row (distinct index) of hrProcessorTable.
        var processorTable = new List<Variable>();
        Messenger.Walk(VersionCode.V2, new IPEndPoint(IPAddress.Loopback, SnmpdFixture.Port), new OctetString("public"),
            new ObjectIdentifier("1.3.6.1.2.1.25.3.3"), processorTable, 1000, WalkMode.WithinSubtree);
        Assert.Equal(processorTable.Select(v => v.Id.ToNumerical().Last()).Distinct().Count().ToString(), api.Value(id, 140));
        Assert.Equal("Yes", api.Value(id, 170));
        Assert.True(scanner.Range.NextRun > DateTime.Now);
    }

    [SkippableFact]
    public async Task An_existing_device_gets_only_its_changed_properties()
    {
        Skip.If(snmpd.SkipReason != null, snmpd.SkipReason);
        using var api = new FakeRestApi();
        api.AddObject(ExistingId, "kept name", (0, "kept name"), (3, SnmpdFixture.SysName), (42, "an older description"),
            (62, "127.0.0.1"), (152, "Linux"), (170, "Yes"));
        using var scanner = new ScannerHost(api.Url);

        await scanner.RunScanTask();

        Assert.DoesNotContain(api.Requests, r => r.Method == "POST" && r.Url == "/V1/objects");
        // Found by host name or IP address (the names as the REST API's filter takes them).
        Assert.Contains(api.Requests, r => r.Url.Contains($"Hostname eq '{SnmpdFixture.SysName}' or IPaddress eq '127.0.0.1'"));
        var changed = api.PropertyPosts(ExistingId).Last()["value"]!.AsArray().Select(p => (int)p!["kindId"]!).ToList();
        Assert.Contains(1042, changed);
        Assert.DoesNotContain(1003, changed);
        Assert.DoesNotContain(1000, changed);
        Assert.Equal(SnmpdFixture.SysDescr, api.Value(ExistingId, 42));
        Assert.Equal("kept name", api.Objects[ExistingId]["name"]!.ToString());
    }

    [SkippableFact]
    public async Task An_object_the_scanner_must_not_manage_is_left_as_it_is()
    {
        Skip.If(snmpd.SkipReason != null, snmpd.SkipReason);
        using var api = new FakeRestApi();
        api.AddObject(ExistingId, "kept name", (3, SnmpdFixture.SysName), (42, "an older description"), (170, "No"));
        using var scanner = new ScannerHost(api.Url);

        await scanner.RunScanTask();

        Assert.Empty(api.PropertyPosts(ExistingId));
        Assert.DoesNotContain(api.Requests, r => r.Method == "POST" && r.Url == "/V1/objects");
        Assert.Contains(scanner.Logs, l => l.Contains($"Object {ExistingId} of device 127.0.0.1 is not managed"));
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
