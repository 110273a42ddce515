/*
 * Gathers a hardware inventory from WMI and returns it as a dictionary with the class entries
 * under wmiClasses and their associations under wmiRelations. Core classes are scanned first and
 * passed to the associators scan. Monitor, BitLocker, TPM and power-off entries are then appended,
 * but only when the shared comparer finds no equal entry already in the list. If a
 * Win32_ComputerSystem entry is found, it is then given the virtual host name, the last logged-on
 * user and the DNS domain.
 */
using Mimerex.AgentService.Utils;
using Microsoft.Extensions.Logging;
namespace Mimerex.AgentService.Services.Implementations
{
    public class ScanHwService : ServiceBase, IScanHwService
    {
        private readonly IIdentifierService identifierService;
        private readonly IWmiService wmiService;
        private readonly IAssociatorsService associatorsService;

        /// <summary>
        /// Decides which entries count as equal when extra scan results are merged into the core
        /// class list, and one instance serves every scan.
        /// </summary>
        private static readonly WmiDictionaryComparer wmiComparer = new WmiDictionaryComparer();

        public ScanHwService(ILogger<ScanHwService> logger,
                             IIdentifierService identifierService,
                             IWmiService wmiService,
                             IAssociatorsService associatorsService)
            : base(logger)
        {
            this.identifierService = identifierService;
            this.wmiService = wmiService;
            this.associatorsService = associatorsService;
        }

        public Dictionary<string, object?>? Scan(string? dnsDomain)
        {
            logger.LogInformation("{Scan} - Starting...", nameof(Scan));

            // Returns null before any scanning, which makes ScanService leave the hardware section
            // out of the report.
            if (!wmiService.IsWmiAvailable())
                return null;
            

            // Core WMI scanning
            var wmiClasses = wmiService.ScanCoreWmi();

            // Receives the class list before the extra entries below are appended to it.
            var wmiRelations = associatorsService.ScanAssociators(wmiClasses);

            // Hardware-specific scanning
            var uniqueResults = new HashSet<object>(
                        wmiClasses,
                        wmiComparer);

            var extraScans = new List<object?>();
            extraScans.AddRange(wmiService.ScanMonitorsWmi());
            extraScans.AddRange(wmiService.ScanBitlockerWmi());
            extraScans.AddRange(wmiService.ScanTpmWmi());
            extraScans.AddRange(wmiService.CollectPowerOffEvents());

            foreach (var item in extraScans)
            {
                // Add returns false when the comparer already holds an equal entry, so duplicates
                // are dropped, whether they match core classes or other extras, and wmiClasses
                // keeps first occurrences in their order.
                if (uniqueResults.Add(item))
                {
                    wmiClasses.Add(item);
                }
            }

            // Skips entries that are not dictionaries and entries whose __class is missing or not
            // a string, and only the first match is enriched.
            var csDict =
            wmiClasses
                .OfType<Dictionary<string, object?>>()
                .FirstOrDefault(d =>
                    d.TryGetValue("__class", out var cls)
                    && cls as string == "Win32_ComputerSystem");

            // csDict is the same object stored in wmiClasses, so these writes change the returned
            // data, while empty or null values leave existing keys untouched.
            if (csDict is not null)
            {
                var vmHost = identifierService.GetVirtualHostName();
                var lastUser = wmiService.GetLastLoggedOnUser();

                if (!string.IsNullOrEmpty(vmHost))
                    csDict["mimerexVirtualMachineHostname"] = vmHost;

                if (!string.IsNullOrEmpty(lastUser))
                    csDict["username"] = lastUser;

                if (!string.IsNullOrEmpty(dnsDomain))
                    csDict["dnsDomain"] = dnsDomain;
            }

            var wmiResults = new Dictionary<string, object?>
            {
                ["wmiClasses"] = wmiClasses,
                ["wmiRelations"] = wmiRelations
            };

            return wmiResults;
        }

    }
}
