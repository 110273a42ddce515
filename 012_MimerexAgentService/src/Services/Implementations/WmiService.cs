/*
 * Runs WMI queries through System.Management to collect hardware and system inventory. The public
 * scan methods choose class lists and namespaces and pass them to GetWmiData and
 * GetDataFromWmiClass. Those turn each ManagementObject into a dictionary of its non-null
 * properties plus __path, __namespace and __class keys, and drop repeats using one shared
 * WmiDictionaryComparer. The BitLocker and TPM scans first check that their class exists and
 * otherwise return an empty list. GetLastLoggedOnUser chains two queries: it finds the newest
 * logon session among the listed logon types, then reads the Win32_LoggedOnUser link for it and
 * parses Domain\Name. Query failures are logged and become empty lists, null or false.
 */
using Mimerex.AgentService.Utils;
using System.Management;

namespace Mimerex.AgentService.Services.Implementations
{
    public class WmiService : ServiceBase, IWmiService
    {
        /// <summary>
        /// All queried in root\cimv2. Querying a CIM_ base class also returns instances of its
        /// derived classes, so one object can come back from more than one entry; GetWmiData passes
        /// every result through the comparer to drop repeats.
        /// </summary>
        public static readonly string[] WmiCoreClasses =
        [
            "CIM_ComputerSystem",
            "CIM_BIOSElement",
            "CIM_PhysicalElement",
            "CIM_OperatingSystem",
            "CIM_CoolingDevice",
            "CIM_Scanner",
            "CIM_PotsModem",
            "CIM_StorageExtent",
            "CIM_NetworkAdapter",
            "Win32_MotherboardDevice",
            "CIM_UserDevice",
            "CIM_Sensor",
            "CIM_Controller",
            "CIM_USBDevice",
            "CIM_USBHub",
            "CIM_AlarmDevice",
            "Win32_SoundDevice",
            "Win32_Processor",
            "CIM_Battery",
            "CIM_MediaAccessDevice",
            "Win32_Bus",
            "CIM_Printer",
            "CIM_PowerSupply",
            "CIM_Chassis",
        ];

        /// <summary>
        /// Queried in root\wmi. WmiMonitorID also switches on byte-array decoding in GetWmiData.
        /// </summary>
        public static readonly string[] WmiMonitorClasses =
        [
            "WmiMonitorID",
            "WmiMonitorBasicDisplayParams"
        ];

        /// <summary>
        /// One static comparer shared by every HashSet in this class; what counts as a duplicate is
        /// decided inside WmiDictionaryComparer.
        /// </summary>
        private static readonly WmiDictionaryComparer wmiComparer = new();

        public WmiService(ILogger<ScanService> logger) : base(logger)
        {
        }

        public bool IsWmiAvailable()
        {
            try
            {
                // Probes with a query on the operating-system class. Any returned instance means
                // WMI answered, and any exception means it is treated as unavailable.
                var searcher = new ManagementObjectSearcher("root\\cimv2", "SELECT * FROM Win32_OperatingSystem");

                using (ManagementObjectCollection collection = searcher.Get())
                {
                    return collection.Count > 0;
                }
            }
            catch (Exception ex)
            {
                // Logs troubleshooting steps together with the method name, then reports
                // unavailability as false instead of throwing.
                logger.LogError(ex, "{WmiIsReady} - WMI is not available.\r\n- check if *Windows Management Instrumentation* service is running,\r\n- try to check WMI with Powershell command: Get-WmiObject Win32_OperatingSystem,\r\n- if WMI is corrupted, you can try rebuilding it: \r\n    winmgmt /verifyrepository\r\n    winmgmt /salvagerepository", nameof(IsWmiAvailable));

                return false;
            }
        }

        public List<object> ScanCoreWmi()
        {
            logger.LogInformation("{Value} - Scanning HW - Core WMI.", nameof(ScanCoreWmi));

            return GetWmiData(WmiCoreClasses);
        }

        public List<object> ScanMonitorsWmi()
        {
            logger.LogInformation("{Value} - Scanning HW - Core Monitors WMI.", nameof(ScanMonitorsWmi));

            return GetWmiData(WmiMonitorClasses, @"root\wmi");
        }

        public List<object> ScanBitlockerWmi()
        {
            logger.LogInformation("{Value} - Scanning HW - Core Bitlocker WMI.", nameof(ScanBitlockerWmi));

            // The existence check runs first, so a machine without the BitLocker namespace gets an
            // empty list without a per-class warning from GetWmiData.
            return IsBitLockerWmiClassAvailable
                ? GetWmiData(["Win32_EncryptableVolume"], @"root\cimv2\Security\MicrosoftVolumeEncryption")
                : [];
        }

        public List<object> ScanTpmWmi()
        {
            logger.LogInformation("{Value} - Scanning HW - TPM WMI.", nameof(ScanTpmWmi));

            // Same pattern as the BitLocker scan, using the TPM namespace and class.
            return IsTmpWmiClassAvailable
                ? GetWmiData(["Win32_Tpm"], @"root\cimv2\Security\MicrosoftTpm")
                : [];
        }

        public List<object> ScanSpecificWmiClass(string className, string wmiNamespace)
        {
            logger.LogInformation("{Value} - Scanning - {class} WMI.", nameof(ScanSpecificWmiClass), className);

            // Single-class entry point. StoreAppService calls it for Win32_InstalledStoreProgram;
            // failures come back as an empty list.
            return GetWmiData([className], wmiNamespace);
        }

        public List<object> CollectPowerOffEvents()
        {
            logger.LogInformation("{Value} - Scanning HW - Collecting power of events.", nameof(CollectPowerOffEvents));

            List<object> combinedList = [];
            // The set starts empty because combinedList is empty. It only tracks which items have
            // been seen, while combinedList keeps first-seen order.
            HashSet<object> hashSet = new(combinedList, wmiComparer);

            string wmiClass = "Win32_NTLogEvent";
            // Selects System-log events with EventType 3 and one of the listed event codes; code 1
            // counts only when it comes from the Power-Troubleshooter source.
            string queryShutDowns = @"SELECT * 
            FROM " + wmiClass + @"
            WHERE LogFile=""System""
	            AND EventType=3
	            AND (EventCode=13
		            OR EventCode=42
		            OR (EventCode=1
			            AND SourceName=""Microsoft-Windows-Power-Troubleshooter""
		            )
	            )";

            try
            {
                // At most 20 events are kept; the cap is applied in GetDataFromWmiClass while rows
                // are read, in the order WMI returns them.
                var objectsShutDown = GetDataFromWmiClass(queryShutDowns, @"root\cimv2", 20);
                if (objectsShutDown != null && objectsShutDown.Count > 0)
                {
                    foreach (var item in objectsShutDown)
                    {
                        if (hashSet.Add(item))
                        {
                            combinedList.Add(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "Error while searching in WMI class: {WmiClass}", wmiClass);
            }

            return combinedList;
        }

        public string? GetLastLoggedOnUser()
        {
            logger.LogInformation("{Value} - Scanning HW - Getting last logged-on user.", nameof(GetLastLoggedOnUser));

            // Get the latest session
            string wmiClass = "Win32_LogonSession";
            // Restricts the sessions to the four listed LogonType values.
            string queryLogonSessions = "SELECT * FROM " + wmiClass + " WHERE LogonType=2 or LogonType=10 or LogonType=11 or LogonType=12";
            string? login = null;

            try
            {
                // Running maximum: the start time and id of the newest session seen so far.
                int? logonIdMax = null;
                DateTime? logonTimeMax = null;

                var searcher = new ManagementObjectSearcher(@"root\cimv2", queryLogonSessions);
                using (ManagementObjectCollection collection = searcher.Get())
                {
                    foreach (var item in collection.Cast<ManagementObject>())
                    {
                        int? logonId = null;
                        DateTime? logonTime = null;

                        // Get logonId and logonTime
                        if (item.Properties.Count > 0)
                        {
                            // Scans properties for LogonId and StartTime by case-insensitive name,
                            // and stops as soon as both are known.
                            foreach (PropertyData property in item.Properties)
                            {
                                if (!string.IsNullOrEmpty(property?.Name) && property?.Value != null)
                                {
                                    if (property.Name.Equals("logonid", StringComparison.InvariantCultureIgnoreCase))
                                    {

                                        string? val = property.Value.ToString();
                                        if (val != null)
                                        {
                                            // LogonId arrives as text. A value outside the int
                                            // range makes int.Parse throw, which the outer catch
                                            // logs, and the method returns null.
                                            logonId = int.Parse(val);
                                        }
                                    }
                                    else if (property.Name.Equals("starttime", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        // Converts the DMTF datetime string WMI uses into a local
                                        // DateTime.
                                        logonTime = ManagementDateTimeConverter.ToDateTime(property.Value.ToString());
                                    }
                                    if (logonId != null && logonTime != null)
                                    {
                                        break;
                                    }
                                }
                            }

                            // A lifted > comparison is false when either side is null, so the
                            // second clause handles the first session that has a start time.
                            // Sessions without a start time are never chosen, and on a tie the
                            // earlier one is kept.
                            if (logonTime > logonTimeMax || (logonTime != null && logonTimeMax == null))
                            {
                                logonTimeMax = logonTime;
                                logonIdMax = logonId;
                            }
                        }
                    }


                    // Get logon session user
                    wmiClass = "Win32_LoggedOnUser";
                    // The link is found by matching the Dependent reference text exactly. If no
                    // session was chosen, logonIdMax is null and interpolates as empty, giving
                    // LogonId=''.
                    queryLogonSessions = $@"SELECT * FROM {wmiClass} WHERE Dependent = ""Win32_LogonSession.LogonId='{logonIdMax}'""";

                    string? antecedentMax = null;

                    searcher = new ManagementObjectSearcher(@"root\cimv2", queryLogonSessions);
                    // The break below only leaves the property loop, so when several links match,
                    // the Antecedent of the last one wins.
                    foreach (var item in searcher.Get().Cast<ManagementObject>())
                    {
                        if (item.Properties.Count > 0)
                        {
                            foreach (PropertyData property in item.Properties)
                            {
                                if (!string.IsNullOrEmpty(property?.Name) && property?.Value != null)
                                {
                                    if (property.Name.Equals("antecedent", StringComparison.InvariantCultureIgnoreCase))
                                    {

                                        string? val = property.Value.ToString();
                                        if (val != null)
                                        {
                                            antecedentMax = val;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Login stays null unless an Antecedent was found and parsed into a non-empty
                    // string.
                    if (!string.IsNullOrEmpty(antecedentMax))
                    {
                        string? parseLogin = ParseLoginFromAntecedent(antecedentMax);
                        if (!string.IsNullOrEmpty(parseLogin))
                        {
                            login = parseLogin;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "Error while searching in WMI class: {WmiClass}", wmiClass);
            }

            return login;
        }


        #region PRIVATE METHODS

        /// <summary>
        /// decodeByteArray is a local copy that is never reset. Once WmiMonitorID is met, every
        /// later class in the same call is decoded too; with WmiMonitorClasses,
        /// WmiMonitorBasicDisplayParams is decoded as well.
        /// </summary>
        private List<object> GetWmiData(string[] classes, string wmiNamespace = @"root\cimv2", bool decodeByteArray = false)
        {
            List<object> combinedList = [];
            HashSet<object> hashSet = new HashSet<object>(combinedList, wmiComparer);

            foreach (var wmiClass in classes)
            {
                try
                {
                    if (wmiClass.Equals("WmiMonitorID", StringComparison.OrdinalIgnoreCase))
                    {
                        decodeByteArray = true;
                    }

                    // No row cap here; each class is read in full.
                    var objects = GetDataFromWmiClass($"SELECT * FROM {wmiClass}", wmiNamespace, null, decodeByteArray);
                    if (objects != null && objects.Count > 0)
                    {
                        foreach (var item in objects)
                        {
                            // Add returns false for an item the comparer treats as equal to one
                            // already seen, so the first occurrence and its position are kept.
                            if (hashSet.Add(item))
                            {
                                combinedList.Add(item);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The catch is per class, so one missing or failing class only loses its own
                    // rows.
                    logger.LogWarning(ex, "Error while searching in WMI class: {WmiClass}", wmiClass);
                }
            }

            return combinedList;
        }

        /// <summary>
        /// Retrieves WMI data from the specified WMI class.
        /// </summary>
        /// <param name="query">The WMI query to retrieve data.</param>
        /// <param name="wmiNamespace">The WMI namespace where the query executes (default: root\cimv2).</param>
        /// <param name="top">The maximum number of top rows to retrieve (optional).</param>
        /// <param name="decodeByteArray">Indicates whether to decode byte arrays (default: false).</param>
        /// <returns>A list of objects retrieved from the WMI.</returns>
        private List<object> GetDataFromWmiClass(string query, string wmiNamespace = "root\\cimv2", int? top = null, bool decodeByteArray = false)
        {
            List<object> listObjects = [];

            ManagementObjectSearcher wmiSearcher = new(wmiNamespace, query);
            using (var objSet = wmiSearcher.Get())
            {
                foreach (var item in objSet.Cast<ManagementObject>())
                {
                    // Instances with no properties are skipped, as is Win32_DesktopMonitor by
                    // exact class name, including when it comes back through a base-class query.
                    if (item.Properties.Count == 0 || item.Path.ClassName == "Win32_DesktopMonitor")
                    {
                        continue;
                    }

                    // Check if top is set and limit the number of results
                    if (top != null && (listObjects.Count >= top))
                    {
                        break;
                    }

                    // Each item first records its relative path, namespace path and class name
                    // under the __ keys; then each property with a non-null value is added under
                    // its own name.
                    Dictionary<string, object> itemProperties = new Dictionary<string, object>
                    {
                        ["__path"] = item.Path.RelativePath,
                        ["__namespace"] = item.Path.NamespacePath,
                        ["__class"] = item.Path.ClassName,
                    };

                    foreach (var property in item.Properties)
                    {
                        if (property.Value != null)
                        {
                            // Decode byte array if required
                            itemProperties[property.Name] = ObjectHelper.GetValue(property.Value, decodeByteArray);
                        }
                    }

                    listObjects.Add(itemProperties);
                }
            }
            return listObjects;
        }

        /// <summary>
        /// Checks if the BitLocker WMI class (Win32_EncryptableVolume) is available.
        /// </summary>
        /// <returns>True if the class is available, otherwise false.</returns>
        private bool IsBitLockerWmiClassAvailable
        {
            get
            {
                try
                {
                    // Path to the BitLocker WMI namespace
                    ManagementClass managementClass = new("root\\cimv2\\Security\\MicrosoftVolumeEncryption");

                    // Get all WMI classes under the BitLocker namespace
                    ManagementObjectCollection subclasses = managementClass.GetSubclasses();
                    // Matches the class name exactly, so the scan runs only when that class is
                    // listed in the namespace.
                    foreach (ManagementClass subclass in subclasses.Cast<ManagementClass>())
                    {
                        if (subclass.ClassPath.ClassName == "Win32_EncryptableVolume")
                        {
                            return true; // Class exists
                        }
                    }
                }
                catch
                {
                    logger.LogInformation("{Value} - Scanning HW - Bitlocker is not available.", nameof(IsBitLockerWmiClassAvailable));
                }

                return false; // Class not found
            }
        }

        /// <summary>
        /// Checks if the TMP WMI class (Win32_Tpm) is available.
        /// </summary>
        /// <returns>True if the class is available, otherwise false.</returns>
        private bool IsTmpWmiClassAvailable
        {
            get
            {
                try
                {
                    // Path to the TMP WMI namespace
                    ManagementClass managementClass = new("root\\cimv2\\Security\\MicrosoftTpm");

                    // Get all WMI classes under the TMP namespace
                    ManagementObjectCollection subclasses = managementClass.GetSubclasses();
                    foreach (ManagementClass subclass in subclasses.Cast<ManagementClass>())
                    {
                        if (subclass.ClassPath.ClassName == "Win32_Tpm")
                        {
                            return true; // Class exists
                        }
                    }
                }
                catch
                {
                    logger.LogInformation("{Value} - Scanning HW - TMP is not available.", nameof(IsTmpWmiClassAvailable));
                }

                return false; // Class not found
            }
        }

        /// <summary>
        /// Parses the login information from the provided WMI antecedent string.
        /// </summary>
        /// <param name="antecedent">The WMI antecedent string containing domain and name.</param>
        /// <returns>The parsed login string in the format Domain\Username, or null if parsing fails.</returns>
        private string? ParseLoginFromAntecedent(string antecedent)
        {
            // Expects a reference ending in Domain="D",Name="U". Tracing X.Domain="D",Name="U" (21
            // characters): domainStart is 2+8=10 and nameStart is 13. The domain length is
            // 13-10-2=1, giving "D". The user name starts at 19 with length 21-19-1=1, giving "U",
            // so the result is D\U.
            int domainStart = antecedent.IndexOf("Domain=\"") + 8;
            int nameStart = antecedent.IndexOf("Name=\"");

            // Domain must come before Name. Otherwise the method returns null, and the caller then
            // leaves the login null.
            if (domainStart > 0 && nameStart > 0 && domainStart < nameStart)
            {
                string domain = antecedent.Substring(domainStart, nameStart - domainStart - 2);
                string username = antecedent.Substring(nameStart + 6, antecedent.Length - (nameStart + 6) - 1);
                return $"{domain}\\{username}";
            }

            return null;
        }

        private void UpdateMonitorsByReg()
        {

        }
        #endregion
    }
}
