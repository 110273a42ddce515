/*
 * Decides whether software detection runs for a device scope. Only computers qualify, and an unset
 * Import or ScanSoftware flag counts as enabled.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Service;

namespace Mimerex.API.AM.Service;

internal class DeviceScopeService() : ServiceBase,
    IDeviceScopeService
{
    #region IDeviceScopeService

    public bool ShouldDetectSoftware(DeviceScope deviceScope)
    {
        Log.Trace("{DeviceType} {Import} {ScanSoftware}", deviceScope.DeviceType, deviceScope.Import, deviceScope.ScanSoftware);
        // Example: a computer with Import null and ScanSoftware false gives false, and any
        // non-computer gives false whatever its flags.
        return
            deviceScope.ManagedDeviceType == ManagedDeviceType.Computer &&
            ((deviceScope.Import ?? true) && // for computers, Import == null is allowed
             (deviceScope.ScanSoftware ?? true));
    }

    #endregion
}
