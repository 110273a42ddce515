/*
 * Filter settings that decide which Intune devices are provisioned. DeviceType maps to a
 * ManagedDevice.Type, and any other string gives null. Ownership and DeviceCategory act as
 * allow-lists: null or empty accepts everything, and matching ignores case and surrounding spaces.
 */
using Newtonsoft.Json;
using System.Linq;

namespace Mimerex.Service.Models.Intune;

internal class DeviceScope
{
  public string DeviceType { get; set; }
  public bool? Import { get; set; }
  public IEnumerable<string> DeviceCategory { get; set; }
  public IEnumerable<string> Ownership { get; set; }

  /// <summary>
  /// Derived from DeviceType, so it is kept out of JSON.
  /// </summary>
  [JsonIgnore]
  public ManagedDevice.Type? ManagedDeviceType
  {
    get
    {
      if (DeviceType == "computer")
        return ManagedDevice.Type.Computer;
      if (DeviceType == "mobile")
        return ManagedDevice.Type.MobilePhone;
      return null;
    }
  }

  public bool? ScanSoftware { get; set; }

  /// <summary>
  /// A null Import or ScanSoftware counts as enabled; only computers qualify.
  /// </summary>
  public bool ShouldDetectSoftware() =>
    ManagedDeviceType == ManagedDevice.Type.Computer && Import != false && ScanSoftware != false;

  public bool ShouldProvisionOfOwnership(string ownership)
  {
    if (Ownership == null || !Ownership.Any())
      return true;
    // A configured "corporate" also accepts the input "company". A null input matches nothing.
    return Ownership.Any(own => own.ToLower().Trim().Equals(ownership?.ToLower().Trim()) || own.ToLower().Trim().Equals("corporate") && ownership?.ToLower().Trim() == "company");
  }

  public bool ShouldProvisionOfCategory(string category)
  {
    if (DeviceCategory == null || !DeviceCategory.Any())
      return true;
    return DeviceCategory.Any(str => str.ToLower().Trim().Equals(category?.ToLower().Trim()));
  }
}
