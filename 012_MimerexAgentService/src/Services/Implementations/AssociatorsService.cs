/*
 * Collects WMI objects related to a fixed set of hardware classes and records which pairs of
 * objects are linked. For each entry of the Associators table, GetDataFromAssociator lists every
 * instance of the source class. It puts that instance's object path into the query's brace
 * placeholder and runs the resulting ASSOCIATORS OF query. Property sets of the associated objects
 * are appended to the caller's scannedWmiClasses list when not already present, and the return
 * value is a list of path1/path2 link dictionaries. The public ScanAssociators merges those links
 * across all table entries, drops duplicates and moves on when one query throws.
 * NetworkAdapterAssociators runs a separate single query for one adapter.
 */
using Mimerex.AgentService.Utils;
using Microsoft.Extensions.Logging;
using System.Management;
using System.Text.RegularExpressions;

namespace Mimerex.AgentService.Services.Implementations
{
    /// <summary>
    /// The associators service
    /// </summary>
    /// <remarks>
    /// Constructor
    /// </remarks>
    /// <param name="logger"></param>
    public class AssociatorsService(ILogger<AssociatorsService> logger) : ServiceBase(logger), IAssociatorsService
    {
        /// <summary>
        /// Decides whether an associated object's property dictionary has already been collected.
        /// </summary>
        private static readonly WmiDictionaryComparer wmiComparer = new();
        /// <summary>
        /// Decides equality of path1/path2 link dictionaries when merging results from different
        /// queries.
        /// </summary>
        private static readonly AssociatorDictionaryComparer associatorComparer = new();
        /// <summary>
        /// Each key is an ASSOCIATORS OF query whose brace group is a placeholder for a concrete
        /// object path, and each value is the WMI class whose instances fill it. Several keys share
        /// a source class, so that class is enumerated once per key.
        /// </summary>
        private static readonly Dictionary<string, string> Associators = new()
        {
            {"ASSOCIATORS OF {_DiskDrive} WHERE ResultClass = Win32_DiskPartition", "Win32_DiskDrive"},
            {"ASSOCIATORS OF {_DiskDrive} WHERE ResultClass = Win32_PhysicalMedia", "Win32_DiskDrive"},
            {"ASSOCIATORS OF {_DiskPartition} WHERE ResultClass = Win32_LogicalDisk", "Win32_DiskPartition"},
            {"ASSOCIATORS OF {_NetworkAdapter} WHERE ResultClass = Win32_NetworkAdapterConfiguration", "Win32_NetworkAdapter"},
            {"ASSOCIATORS OF {_NetworkAdapter} WHERE ResultClass = Win32_PortResource", "Win32_NetworkAdapter"},
            {"ASSOCIATORS OF {_NetworkAdapter} WHERE ResultClass = Win32_IRQResource", "Win32_NetworkAdapter"},
            {"ASSOCIATORS OF {_NetworkAdapter} WHERE ResultClass = Win32_PnPEntity", "Win32_NetworkAdapter"},
            {"ASSOCIATORS OF {_VideoController} WHERE ResultClass = Win32_PnPEntity", "Win32_VideoController"},
            {"ASSOCIATORS OF {_POTSModem} WHERE ResultClass = Win32_PnPEntity", "Win32_POTSModem"},
            {"ASSOCIATORS OF {_Printer} WHERE ResultClass = Win32_PnPEntity", "Win32_Printer" },
            {"ASSOCIATORS OF {_Keyboard} WHERE ResultClass = Win32_PnPEntity", "Win32_Keyboard" },
            {"ASSOCIATORS OF {_USBController} WHERE ResultClass = Win32_PnPEntity", "Win32_USBController"},
            {"ASSOCIATORS OF {_USBHub} WHERE ResultClass = Win32_PnPEntity", "Win32_USBHub"},
            {"ASSOCIATORS OF {_Processor} WHERE ResultClass = Win32_CacheMemory", "Win32_Processor"},
            {"ASSOCIATORS OF {_PhysicalMemoryArray} WHERE ResultClass = Win32_PhysicalMemory", "Win32_PhysicalMemoryArray" }
        };

        /// <summary>
        /// NetworkAdapter associators
        /// </summary>
        /// <param name="releatedWmiClass"></param>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public ManagementObjectCollection NetworkAdapterAssociators(string releatedWmiClass, string deviceId)
        {
            // Doubles backslashes and escapes single quotes so the id can sit inside the quoted
            // key of a WMI object path; a null id leaves the key empty.
            var escapedDeviceId = deviceId?.Replace("\\", "\\\\").Replace("'", "\\'");
            // Double braces in the interpolated string produce the literal braces of the object
            // path; the result class name is inserted as given.
            var query = $"ASSOCIATORS OF {{Win32_NetworkAdapter.DeviceId='{escapedDeviceId}'}} WHERE ResultClass={releatedWmiClass}";

            var searcher = new ManagementObjectSearcher(query);

            // Running the query yields the associated objects, and the collection goes back to the
            // caller.
            return searcher.Get();
        }

        /// <summary>
        /// Returbs focieted WMI clasaa
        /// </summary>
        /// <param name="associatorString"></param>
        /// <returns></returns>
        private static ManagementObjectCollection GetAssociators(string associatorString)
        {
            // Expects a complete query with the placeholder already replaced.
            var searcher = new ManagementObjectSearcher(associatorString);
            return searcher.Get();
        }

        /// <summary>
        /// Scans associators using a default set of associator queries.
        /// </summary>
        /// <param name="scannedWmiClasses">List of already scanned WMI classes to avoid duplicates.</param>
        /// <returns>List of new associated WMI class data.</returns>
        public List<object> ScanAssociators(List<object> scannedWmiClasses)
        {
            logger.LogInformation("{Value} - Scanning associators.", nameof(ScanAssociators));
            // Runs the built-in table; the caller's list is extended in place with newly found
            // property sets.
            return ScanAssociators(Associators, scannedWmiClasses);
        }

        private List<object> ScanAssociators(Dictionary<string, string> associators, List<object> scannedWmiClasses)
        {
            logger.LogInformation("{Value} - Scanning associators.", nameof(ScanAssociators));

            // The list keeps first-seen order, while the set only filters out duplicate links; the
            // set starts from the still empty list.
            List<object> associatorItems = [];
            HashSet<object> newWMIClasses = new(associatorItems, associatorComparer);

            foreach (var associator in associators)
            {
                try
                {
                    // If one associator throws, its links are lost, but property sets it already
                    // appended to scannedWmiClasses stay; the loop then continues with the next
                    // entry.
                    var newItems = GetDataFromAssociator(associator, scannedWmiClasses);

                    if (newItems != null && newItems.Count != 0)
                    {
                        foreach (var item in newItems)
                        {
                            if (newWMIClasses.Add(item))
                            {
                                associatorItems.Add(item);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.LogWarning(ex, $"Error while searching in associator: {{ass}}", associator.Key);
                }
            }
            return associatorItems;
        }


        private List<object> GetDataFromAssociator(KeyValuePair<string, string> associator, List<object> scannedWmiClasses)
        {
            logger.LogInformation("{Value} - Scanning associator - {assoc}.", nameof(GetDataFromAssociator), associator.Key);

            // Matches a brace-delimited group such as {_DiskDrive}; Regex.Replace swaps it for the
            // instance path.
            const string wmiClassPattern = @"\{[^}]*\}";

            List<object> associatorItems = [];
            // Seeded with the caller's list, so objects found by earlier associators or earlier
            // scans are not appended again.
            HashSet<object> newWMIClasses = new(scannedWmiClasses, wmiComparer);

            var searcher = new ManagementObjectSearcher($"SELECT * FROM {associator.Value}");
            var collection = searcher.Get();

            foreach (var mbo in collection.Cast<ManagementObject>())
            {
                string deviceId;
                // Win32_PhysicalMemoryArray instances are identified by Tag instead of DeviceID,
                // both when reading the id and when building the path.
                if (associator.Value != "Win32_PhysicalMemoryArray")
                {
                    deviceId = mbo["DeviceID"]?.ToString();
                }
                else
                {
                    deviceId = mbo["Tag"]?.ToString();
                }

                // Instances without an identifier are skipped because no object path can be built
                // for them.
                if (deviceId != null)
                {
                    string assocKey;
                    var escapedId = deviceId.Replace("\\", "\\\\").Replace("'", "\\'");
                    if (associator.Value != "Win32_PhysicalMemoryArray")
                    {
                        // For example, a Win32_DiskDrive with DeviceID X\1 gives
                        // {Win32_DiskDrive.DeviceID='X\\1'}, and the first table key becomes
                        // ASSOCIATORS OF {Win32_DiskDrive.DeviceID='X\\1'} WHERE ResultClass =
                        // Win32_DiskPartition.
                        assocKey = $"{{{mbo.Path.ClassName}.DeviceID='{escapedId}'}}";
                    }
                    else
                    {
                        assocKey = $"{{{mbo.Path.ClassName}.Tag='{escapedId}'}}";
                    }

                    string replaceString = Regex.Replace(associator.Key, wmiClassPattern, assocKey);
                    var associatorCollection = GetAssociators(replaceString);

                    foreach (var assocItem in associatorCollection.Cast<ManagementObject>())
                    {
                        // Objects without properties get no property record but still produce a
                        // link below.
                        if (assocItem.Properties.Count != 0)
                        {
                            // Path, namespace and class are stored under double-underscore keys
                            // next to the object's non-null properties, which are converted by
                            // ObjectHelper.GetValue.
                            var newProperties = new Dictionary<string, object>
                            {
                                ["__path"] = assocItem.Path.RelativePath,
                                ["__namespace"] = assocItem.Path.NamespacePath,
                                ["__class"] = assocItem.Path.ClassName
                            };

                            foreach (var prop in assocItem.Properties)
                            {
                                if (prop.Value != null)
                                {
                                    newProperties[prop.Name] = ObjectHelper.GetValue(prop.Value, false);
                                }
                            }

                            // Only property sets the comparer has not seen are appended, so the
                            // caller's list grows as a side effect of the scan.
                            if (newWMIClasses.Add(newProperties))
                            {
                                scannedWmiClasses.Add(newProperties);
                            }
                        }

                        // Each associated object gives one link from the source instance (path1)
                        // to the associated object (path2); ScanAssociators removes duplicates
                        // across queries.
                        var items = new Dictionary<string, string>();

                        logger.LogInformation("Found associator: " + assocItem.Path.RelativePath + " for DeviceID: " + deviceId);

                        items["path1"] = mbo.Path.RelativePath;
                        items["path2"] = assocItem.Path.RelativePath;
                        associatorItems.Add(items);
                    }
                }
            }
            // Only links are returned; the property data reach the caller through
            // scannedWmiClasses.
            return associatorItems;
        }


    }
}
