/*
 * Expands scanned WMI objects with their associators, including those of network adapters.
 */
using System.Collections.Generic;
using System.Management;

namespace Mimerex.AgentService.Services;

public interface IAssociatorsService
{
    List<object> ScanAssociators(List<object> scannedWmiClasses);

    ManagementObjectCollection NetworkAdapterAssociators(string releatedWmiClass, string deviceId);
}
