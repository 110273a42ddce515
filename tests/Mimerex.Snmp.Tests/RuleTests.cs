/*
 * Tests the scan rules with no network and no database. FindObjectType matches a device
 * description against the SNMP object types' regexes and yields an object type, and
 * GetDeviceFromType turns that type into a device class. GetChangedProperties compares the values
 * read from a device with an existing object's properties and returns only the updates. ObjectWith
 * builds such objects, giving each property the KindId 1000 plus its kind code.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Mimerex.Snmp.Scanner.Models;
using Mimerex.Snmp.Scanner.Models.SnmpDevices;
using Mimerex.Snmp.Scanner.Services.Implementation;
using Xunit;
using Object = Mimerex.Snmp.Scanner.Models.Object;
using static Mimerex.Snmp.Scanner.Models.Kind;

namespace Mimerex.Snmp.Tests;

/// <summary>
/// The rules a scan rests on: a device's kind by the SNMP object types' regexes, and which
/// properties of an existing object change.
/// </summary>
public class RuleTests
{
    [Fact]
    public void The_device_kind_comes_from_the_first_regex_matching_its_description()
    {
        // Two patterns: "printer|LaserJet" leads to type 21, and "^Linux", anchored to the start,
        // leads to type 5.
        var snmpObjectTypes = new List<SnmpObjectType>
        {
            new() { Id = 1, Regex = "printer|LaserJet", ObjectTypeId = 21 },
            new() { Id = 2, Regex = "^Linux", ObjectTypeId = 5 },
        };
        var objectTypes = new List<ObjectType>
        {
            new() { Id = 5, Name = "Desktop computer", IsComputer = true },
            new() { Id = 21, Name = "Printer" },
            new() { Id = 60, Name = "Unknown device" },
        };
        // Only GetDeviceFromType is used, so a null logger and an empty configuration are enough.
        var snmpService = new SnmpService(NullLogger<SnmpService>.Instance, new ConfigurationBuilder().Build());

        // "Linux host 6.1.0" matches ^Linux and gives type 5, which has IsComputer set. "HP
        // LaserJet 400" matches LaserJet and gives 21. "Cisco IOS Software" matches neither
        // pattern.
        var computer = ScanService.FindObjectType("Linux host 6.1.0", snmpObjectTypes, objectTypes);
        var printer = ScanService.FindObjectType("HP LaserJet 400", snmpObjectTypes, objectTypes);
        var unknown = ScanService.FindObjectType("Cisco IOS Software", snmpObjectTypes, objectTypes);

        Assert.IsType<ComputerDevice>(snmpService.GetDeviceFromType(computer));
        Assert.IsType<PrinterDevice>(snmpService.GetDeviceFromType(printer));
        // With no regex matching, the type with Id 60, named "Unknown device" in this list, is
        // returned.
        Assert.Equal(60, unknown!.Id);
        Assert.IsType<UnknownDevice>(snmpService.GetDeviceFromType(unknown));
        // Without the REST API's types no kind is known.
        Assert.Null(ScanService.FindObjectType("Linux host 6.1.0", null, null));
    }

    [Fact]
    public void Only_values_read_that_differ_from_the_object_are_changed()
    {
        var device = new ComputerDevice
        {
            HostName = "host",
            Description = "Linux host 6.1.0",
            IPAddress = "10.0.0.5",
            OperatingSystem = "Linux",
            TotalStorageCapacityGB = null, // not read
        };
        // The object has the same host name, an older description and a storage size, and no IP
        // address or OS property.
        var deviceObject = ObjectWith("host",
            (KindCode.HostName, "host"),
            (KindCode.Description, "Linux host 5.10"),
            (KindCode.TotalStorageSpaceInGB, "120"));

        var changed = device.GetChangedProperties(deviceObject);

        // The same host name, a storage size not read, and an IP address and OS the object lacks
        // give no change.
        var update = Assert.Single(changed);
        // 1042 is the KindId ObjectWith gave the Description property (1000 plus its code), so the
        // update targets that property.
        Assert.Equal(1042, update.KindId);
        Assert.Equal("Linux host 6.1.0", update.Value);
        Assert.True(update.LogChange);
    }

    [Fact]
    public void The_name_is_given_only_to_an_object_without_one()
    {
        var device = new UnknownDevice { HostName = "switch-1", IPAddress = "10.0.0.1" };

        // An empty name with a null Name property gets the host name. An object that already has a
        // name gets no update.
        var unnamed = device.GetChangedProperties(ObjectWith("", (KindCode.Name, null)));
        var named = device.GetChangedProperties(ObjectWith("core switch", (KindCode.Name, "core switch")));

        Assert.Equal("switch-1", Assert.Single(unnamed).Value);
        Assert.Empty(named);
    }

    /// <summary>
    /// Each property's KindId is 1000 plus its enum code, so a test can tell from an update's
    /// KindId which property it targets.
    /// </summary>
    private static Object ObjectWith(string name, params (KindCode Code, string? Value)[] values) => new()
    {
        Id = 1,
        Name = name,
        Properties = values.Select(v => new ObjectProperty { Name = v.Code.ToString(), KindId = 1000 + (int)v.Code, KindCode = v.Code, Value = v.Value }).ToList(),
    };
}
