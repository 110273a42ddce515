/*
 * Internal single check that decides from a DeviceScope value whether software detection applies.
 */
using Mimerex.API.AM.Model;

namespace Mimerex.API.AM.Service.Interfaces
{
    internal interface IDeviceScopeService
    {
        bool ShouldDetectSoftware(DeviceScope deviceScope);
    }
}
