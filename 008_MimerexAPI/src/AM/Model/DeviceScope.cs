using Newtonsoft.Json;

namespace Mimerex.API.AM.Model;

/// <summary>
/// One entry of the Intune provisioning scope setting (a JSON list): which managed devices of a
/// type ("computer" or "mobile") are imported and scanned, filtered by category and ownership.
/// An empty or missing filter list matches everything.
/// </summary>
public class DeviceScope
{
    public string DeviceType { get; set; }

    public bool? Import { get; set; }

    public bool? ScanSoftware { get; set; }

    public IEnumerable<string> DeviceCategory { get; set; }

    public IEnumerable<string> Ownership { get; set; }

    [JsonIgnore]
    public ManagedDeviceType? ManagedDeviceType => DeviceType switch
    {
        "computer" => Model.ManagedDeviceType.Computer,
        "mobile" => Model.ManagedDeviceType.MobilePhone,
        _ => null
    };
}
