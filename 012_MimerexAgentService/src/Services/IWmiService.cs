/*
 * WMI queries: an availability check, core, monitor, BitLocker, TPM and per-class scans, power-off
 * events and the last logged-on user.
 */
using System.Collections.Generic;

namespace Mimerex.AgentService.Services;

public interface IWmiService
{
    bool IsWmiAvailable();

    List<object> ScanCoreWmi();

    List<object> ScanMonitorsWmi();

    List<object> ScanBitlockerWmi();

    List<object> ScanTpmWmi();

    List<object> ScanSpecificWmiClass(string className, string wmiNamespace);

    List<object> CollectPowerOffEvents();

    string GetLastLoggedOnUser();
}
