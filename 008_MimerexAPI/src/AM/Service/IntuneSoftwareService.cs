/*
 * Reports whether software detection is on for Intune. It reads the provisioning scope property as
 * a JSON list of device scopes and asks the device scope service whether any of them should detect
 * software.
 */
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.AM.Model;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Repository;
using Newtonsoft.Json;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.AM.Service.Interfaces;

namespace Mimerex.API.AM.Service;

internal class IntuneSoftwareService : ServiceBase, IIntuneSoftwareService
{
    private readonly IPropertyRepository propertyRepository;
    private readonly IDeviceScopeService deviceScopeService;

    public IntuneSoftwareService(IPropertyRepository propertyRepository, IDeviceScopeService deviceScopeService)
    {
        this.propertyRepository = propertyRepository;
        this.deviceScopeService = deviceScopeService;
    }

    public bool IsSoftwareDetectionEnabled()
    {
        Log.Trace("");

        return GetDeviceScopes().Any(deviceScopeService.ShouldDetectSoftware);
    }

    /// <summary>
    /// A JSON value of null gives an empty list, so detection is reported as off.
    /// </summary>
    private IEnumerable<DeviceScope> GetDeviceScopes() =>
        JsonConvert.DeserializeObject<IEnumerable<DeviceScope>>(
            propertyRepository.IntuneProvisioningScope.Value)
        ?? [];
}
