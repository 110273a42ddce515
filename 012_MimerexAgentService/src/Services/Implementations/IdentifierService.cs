/*
 * Collects identifiers for the local machine: host name, BIOS serial number, model and chassis
 * type through WMI queries, the agent's device ID from stored agent data, the DNS domain, a
 * virtual host name from the registry, and the MAC addresses of real network adapters. Each method
 * is independent and catches its own exceptions, returning an empty string, 0 or the addresses
 * gathered so far. GetMacAddresses is the most involved: it combines WMI adapter data with
 * associator lookups from IAssociatorsService and the two name lists held by the class to drop
 * virtual, dial-up and loopback adapters.
 */
using Mimerex.AgentService.Utils;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.AgentService.Services.Implementations
{
    public class IdentifierService : ServiceBase, IIdentifierService
    {
        /// <summary>
        /// Supplies related WMI objects for an adapter's DeviceID; used only by GetMacAddresses.
        /// </summary>
        private readonly IAssociatorsService associatorsService;
        private readonly IAgentDataService agentDataService;

        // List of fake network adapter names that need to be filtered out
        private readonly List<string> invalidNetworkServiceNames =
        [
            "",
            "AsyncMac",
            "msloop",
            "VMnetx",
            "VMnetadapter",
            "PptpMiniport",
            "Rasl2tp",
            "Raspti",
            "Rasirda",
            "RasPppoe",
            "NdisWan4",
            "NdisWan",
            "NdisIP"
        ];

        // List of fake network adapter descriptions that need to be filtered out
        private readonly List<string> invalidNetworkDescriptions =
        [
            "PPP Adapter",
            "VirtualBox",
            "Check Point Virtual Network Adapter"
        ];

        /// <summary>
        /// The filter lists are initialised inline, so only the two services arrive through the
        /// constructor.
        /// </summary>
        public IdentifierService(ILogger<IdentifierService> logger, IAssociatorsService associatorsService, IAgentDataService agentDataService) : base(logger)
        {
            this.associatorsService = associatorsService;
            this.agentDataService = agentDataService;
        }

        // Get host name
        public string GetHostName()
        {
            logger.LogInformation("{Value} - Getting hostnumber.", nameof(GetHostName));

            try
            {
                // Using WMI query to get the system info
                var searcher = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem");
                // The first Win32_ComputerSystem instance with a non-null Name wins; no instances
                // give an empty string.
                foreach (var item in searcher.Get())
                {
                    var hostNumber = item["Name"];
                    if (hostNumber != null)
                    {
                        return hostNumber.ToString() ?? string.Empty;
                    }
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed in {GetHostName}.", nameof(GetHostName));
                return string.Empty;
            }
        }

        // Get Mimerex Agent id from agent data.
        public string GetAgentId()
        {
            logger.LogInformation("{GetAgentId} - Getting Agent device ID.", nameof(GetAgentId));

            try
            {
                // Any exception from reading the stored agent state is turned into an empty
                // string.
                return agentDataService.GetState().MimerexAgentDeviceId;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed in {GetAgentId}.", nameof(GetAgentId));
                return string.Empty;
            }
        }

        // Get bios serial number
        public string GetBiosSerialNumber()
        {
            logger.LogInformation("{GetBiosSerialNumber} - Getting BIOS serial number.", nameof(GetBiosSerialNumber));

            try
            {
                // Using WMI query to get the system info
                var searcher = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_BIOS");
                foreach (var item in searcher.Get())
                {
                    var serialNumber = item["SerialNumber"];
                    if (serialNumber != null)
                    {
                        return serialNumber.ToString() ?? string.Empty;
                    }
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed in {GetBiosSerialNumber}.", nameof(GetBiosSerialNumber));
                return string.Empty;
            }
        }

        // Get mac addresses
        public IEnumerable<string> GetMacAddresses()
        {
            logger.LogInformation("{GetMacAddresses} - Getting MAC addresses.", nameof(GetMacAddresses));

            var list = new List<string>();
            try
            {
                // The WQL filter already drops adapters without a MAC address, so only adapters
                // with an address reach the checks below.
                var search = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapter WHERE MACAddress IS NOT NULL");

                // Go through all network adapters
                foreach (var queryObj in search.Get())
                {
                    var deviceId = queryObj["DeviceID"]?.ToString();
                    var macAddress = queryObj["MACAddress"]?.ToString();
                    var serviceName = queryObj["ServiceName"]?.ToString();
                    var desc = queryObj["Description"]?.ToString();

                    // All four properties are needed by later steps: DeviceID for the associator
                    // lookups, ServiceName and Description for the fake-adapter filters.
                    if (string.IsNullOrEmpty(deviceId) || string.IsNullOrEmpty(macAddress) || string.IsNullOrEmpty(serviceName) || string.IsNullOrEmpty(desc))
                    {
                        // Skip adapter without required values.
                        continue;
                    }

                    var configAssociators = associatorsService.NetworkAdapterAssociators("Win32_NetworkAdapterConfiguration", deviceId);

                    // Exactly one configuration object is required; a null result, none, or
                    // several make the adapter ineligible.
                    if (configAssociators?.Count != 1)
                    {
                        // Skip adapter with invalid associators count.
                        continue;
                    }

                    var ipEnabled = false;
                    var macExists = false;

                    // The loop reads only the first configuration and breaks; IPEnabled that is
                    // missing or not a bool counts as false.
                    foreach (var item in configAssociators)
                    {
                        ipEnabled = item["IPEnabled"] as bool? ?? false;

                        var macAddressCfg = item["MACAddress"]?.ToString();
                        macExists = macAddressCfg?.Length > 0;
                        break;
                    }

                    // A null associator result counts as zero resources.
                    var portResourcesCount = associatorsService.NetworkAdapterAssociators("Win32_PortResource", deviceId)?.Count ?? 0;
                    var irqResourcesCount = associatorsService.NetworkAdapterAssociators("Win32_IRQResource", deviceId)?.Count ?? 0;

                    // The adapter must also report a non-empty MAC address in its configuration
                    // object, not just in Win32_NetworkAdapter.
                    if (macAddress.Length == 0 || !macExists)
                    {
                        // If the MAC address is empty or missing in the adapter configuration, skip this adapter
                        continue;
                    }

                    // An adapter with any port or IRQ resource is always kept. Without resources
                    // it is dropped when IP is disabled, when its service name is a case-sensitive
                    // substring of an entry in invalidNetworkServiceNames ("NdisWan" matches both
                    // "NdisWan4" and "NdisWan"), or when its description contains an entry of
                    // invalidNetworkDescriptions in any case ("VirtualBox Host-Only Ethernet
                    // Adapter" contains "VirtualBox").
                    if (!(portResourcesCount > 0 || irqResourcesCount > 0) && (ipEnabled == false || invalidNetworkServiceNames.Exists(x => x.Contains(serviceName)) || invalidNetworkDescriptions.Exists(x => desc.Contains(x, StringComparison.InvariantCultureIgnoreCase))))
                    {
                        // If the adapter has no resources, IP address or is a fake adapter, skip it
                        continue;
                    }

                    list.Add(macAddress);
                }
            }
            catch (Exception ex)
            {
                // A failure mid-enumeration still returns the addresses collected before it.
                logger.LogError(ex, "Failed in {GetMacAddresses}.", nameof(GetMacAddresses));
            }
            return list;
        }

        // Get model
        public string GetModel()
        {
            logger.LogInformation("{GetModel} - Getting model.", nameof(GetModel));

            try
            {
                var searcher = new System.Management.ManagementObjectSearcher(
                    "SELECT * FROM Win32_ComputerSystem");

                foreach (var item in searcher.Get())
                {
                    // Same pattern as GetHostName: the first instance with a non-null Model is
                    // returned.
                    var model = item["Model"]; // Win32_ComputerSystem has Model property

                    if (model != null)
                    {
                        return model.ToString() ?? string.Empty;
                    }
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed in {GetModel}.", nameof(GetModel));
                return string.Empty;
            }
        }

        // Get dns domain
        public async Task<string> GetDnsDomainAsync(CancellationToken cancellationToken)
        {
            logger.LogInformation("{GetDnsDomainAsync} - Getting DNS domain.", nameof(GetDnsDomainAsync));
            try
            {
                // 1) Try DNS lookup of the current machine name
                var hostEntry = await Dns.GetHostEntryAsync(Environment.MachineName, cancellationToken).WaitAsync(TimeSpan.FromSeconds(2), cancellationToken);
                var host = hostEntry;

                // 2) Determine DNS domain from hostname
                var dot = host.HostName.IndexOf('.');
                // Everything after the first dot is the domain: "pc01.corp.local" gives
                // "corp.local". A name without a dot, or one starting with a dot, falls through to
                // the fallback.
                if (dot > 0)
                {
                    // The rest of the name after the dot
                    return host.HostName.Substring(dot + 1);
                }
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "DNS lookup failed in {GetDnsDomainAsync}.", nameof(GetDnsDomainAsync));
            }
            try
            {
                // 3) Fallback: Use machine's network domain name
                var domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
                if (!string.IsNullOrWhiteSpace(domainName))
                {
                    return domainName;
                }
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "Failed to get IPGlobalProperties domain in {GetDnsDomainAsync}.", nameof(GetDnsDomainAsync));
            }
            return string.Empty;
        }

        // Get chassis type
        public int GetChassisType()
        {
            logger.LogInformation("{GetChassisType} - Getting chassis type.", nameof(GetChassisType));

            try
            {
                var searcher = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_SystemEnclosure");
                var list = new List<int>();

                foreach (var mgmt in searcher.Get())
                {
                    // ChassisTypes is an array per enclosure; all arrays from all enclosures are
                    // concatenated in enumeration order.
                    var chassisTypes = mgmt["ChassisTypes"];
                    if (chassisTypes != null)
                    {
                        var chassisTypeArray = (ushort[])chassisTypes;
                        list.AddRange(chassisTypeArray.Select(x => (int)x));
                    }
                }

                // The last collected value is returned, so with enclosures reporting [3] and [10]
                // the result is 10; no values give 0.
                return list.LastOrDefault();
            }
            catch (Exception ex)
            {
                // A ChassisTypes value that is not a ushort array throws on the cast and also ends
                // here with 0.
                logger.LogError(ex, "Failed in {GetChassisType}.", nameof(GetChassisType));
                return 0;
            }
        }

        // Get virtual host name from registry
        public string GetVirtualHostName()
        {
            logger.LogInformation("{GetVirtualHostName} - Getting virtual hostname.", nameof(GetVirtualHostName));

            try
            {
                // Try both 32-bit and 64-bit registry views
                var result = RegistryUtils.GetRegistryValue(
                    @"SOFTWARE\Microsoft\Virtual Machine\Guest\Parameters",
                    "PhysicalHostNameFullyQualified",
                    RegistryView.Registry32,
                    RegistryHive.LocalMachine);

                // The 64-bit view is read only when the 32-bit view gives nothing, so a value in
                // both views comes from the 32-bit one.
                if (string.IsNullOrEmpty(result))
                {
                    result = RegistryUtils.GetRegistryValue(
                        @"SOFTWARE\Microsoft\Virtual Machine\Guest\Parameters",
                        "PhysicalHostNameFullyQualified",
                        RegistryView.Registry64,
                        RegistryHive.LocalMachine);
                }

                return result ?? string.Empty;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to get virtual host name from registry.");
                return string.Empty;
            }
        }
    }
}
