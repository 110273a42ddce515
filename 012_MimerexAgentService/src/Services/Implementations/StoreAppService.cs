/*
 * Collects installed Microsoft Store apps for a scan. ScanStoreApps runs three steps in order: it
 * reads Win32_InstalledStoreProgram through IWmiService into StoreApp records; it enriches each
 * record from its AppxManifest.xml under Program Files\WindowsApps; and it saves the results into
 * the ScanState. Enrichment filters out packages with no visible, non-hosted Application, resolves
 * ms-resource names through the MRT cache under HKEY_USERS\.DEFAULT, and uses the folder's
 * creation time as the install date. Only apps that pass every manifest check get IsValidApp set,
 * and only those are saved, each with a matching Uninstall-type RegistryValue. Errors are logged
 * at each level rather than rethrown.
 */
using Mimerex.AgentService.Models.Scan;
using Microsoft.Win32;
using System.Xml;
using File = System.IO.File;

namespace Mimerex.AgentService.Services.Implementations
{
    public class StoreAppService : ServiceBase, IStoreAppService
    {
        /// <summary>
        /// Injected WMI access; this class uses it only for the single store-program query.
        /// </summary>
        private readonly IWmiService wmiService;

        public StoreAppService(ILogger<StoreAppService> logger, IWmiService wmiService) : base(logger)
        {
            this.wmiService = wmiService;
        }

        public void ScanStoreApps(ScanState scanState)
        {
            logger.LogInformation("Scanning Windows Store Apps...");

            // Exceptions from any step are logged and swallowed. Apps already added to scanState
            // before a failure in the save step stay there.
            try
            {
                // Get apps using WMI
                List<StoreApp> appsList = GetWmiInstalledStoreAppsList();
                // An empty result ends the scan here, before any manifest or registry work, and
                // leaves scanState untouched.
                if (appsList == null || appsList.Count == 0)
                {
                    logger.LogDebug("No Windows Store Apps found via WMI.");
                    return;
                }

                // Update WMI Apps from AppxManifest
                UpdateWmiAppsFromAppxManifest(appsList);

                // Only records that ProcessAppManifest marked valid reach the scan state; all
                // others are dropped here.
                SaveAppsToScanState(appsList, scanState);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error while processing Windows Store Apps.");
            }
        }

        #region PRIVATE METHODS

        /// <summary>
        /// Gets installed Windows Store Apps using WMI.
        /// </summary>
        private List<StoreApp> GetWmiInstalledStoreAppsList()
        {
            logger.LogInformation("Retrieving Windows Store Apps via WMI...");

            // The list is returned even if the query fails, holding whatever was collected before
            // the exception.
            List<StoreApp> appsList = new List<StoreApp>();

            try
            {
                // Query WMI for Windows Store Apps
                List<object> wmiApps = wmiService.ScanSpecificWmiClass("Win32_InstalledStoreProgram", @"root\cimv2");

                foreach (var app in wmiApps)
                {
                    // Objects that are not dictionaries are skipped. The indexers below require
                    // each key to be present. An instance missing ProgramId, Name or Version
                    // throws KeyNotFoundException, which the catch logs, and the apps gathered
                    // before it are kept.
                    if (app is Dictionary<string, object> dict)
                    {
                        StoreApp newApp = new StoreApp
                        {
                            ProgramId = dict["ProgramId"] as string,
                            Path = "Appx\\" + (dict["Name"] as string),
                            Version = dict["Version"] as string
                        };

                        appsList.Add(newApp);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error retrieving Windows Store Apps via WMI.");
            }

            return appsList;
        }

        /// <summary>
        /// Updates Windows Store Apps from AppxManifest.
        /// </summary>
        private void UpdateWmiAppsFromAppxManifest(List<StoreApp> storeApps)
        {
            logger.LogInformation("Updating Windows Store Apps from AppxManifest...");

            // ProgramW6432 gives the 64-bit Program Files folder even from a 32-bit process; the
            // literal default applies only when the variable is unset.
            string programFilesPath = Environment.GetEnvironmentVariable("ProgramW6432") ?? @"C:\Program Files";

            foreach (var storeApp in storeApps)
            {
                // ProgramId is the folder name under WindowsApps. Without it no manifest path can
                // be built, so the app stays invalid and is dropped at save time.
                if (string.IsNullOrEmpty(storeApp.ProgramId))
                {
                    logger.LogDebug($@"Store App {storeApp.Path} has no Program ID set. Skipping.");
                    continue;
                }

                // For example, C:\Program Files plus ProgramId P gives C:\Program
                // Files\WindowsApps\P.
                string appPath = System.IO.Path.Combine(programFilesPath, "WindowsApps", storeApp.ProgramId);
                logger.LogDebug($"Processing AppxManifest for: {appPath}");

                // A missing folder or manifest only skips this app; IsValidApp stays false.
                if (!Directory.Exists(appPath))
                {
                    logger.LogDebug($@"Folder not found: {appPath}");
                    continue;
                }

                string manifestFile = System.IO.Path.Combine(appPath, "AppxManifest.xml");
                if (!File.Exists(manifestFile))
                {
                    logger.LogDebug($@"AppxManifest not found: {manifestFile}");
                    continue;
                }

                ProcessAppManifest(storeApp, manifestFile, appPath);
            }
        }

        /// <summary>
        /// Processes individual AppxManifest and updates store app metadata.
        /// </summary>
        private void ProcessAppManifest(StoreApp app, string manifestPath, string folderPath)
        {
            // Load or XPath failures are logged per manifest. Because IsValidApp is set only at
            // the end, a failure partway leaves the app invalid even if DisplayName was already
            // filled.
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(manifestPath);
                XmlElement? root = xmlDoc.DocumentElement;

                if (root == null)
                {
                    logger.LogDebug($@"Invalid AppxManifest: {manifestPath}");
                    return;
                }

                // The XPath expressions use prefixes, so they need this manager; "default" maps
                // the foundation namespace that the Package, Properties and Applications elements
                // live in.
                XmlNamespaceManager nsManager = new XmlNamespaceManager(root.OwnerDocument.NameTable);
                nsManager.AddNamespace("default", "http://schemas.microsoft.com/appx/manifest/foundation/windows10");
                nsManager.AddNamespace("uap", "http://schemas.microsoft.com/appx/manifest/uap/windows10");
                nsManager.AddNamespace("mp", "http://schemas.microsoft.com/appx/2014/phone/manifest");

                // Check if it is an Application (not a common update)
                if (!ExistsNode(root, nsManager, "/default:Package/default:Applications/default:Application"))
                {
                    return;
                }

                // Check if it is NOT ApplicationRoleHost type
                if (XmlNodeHasAttribute(root, nsManager, "/default:Package/default:Applications/default:Application", "uap10:HostId"))
                {
                    return;
                }

                // Check if it is specified that it should NOT appear in menu or search
                if (!IsVisibleInApps(root, nsManager))
                {
                    return;
                }

                string programFilesPath = Environment.GetEnvironmentVariable("ProgramW6432") ?? @"C:\Program Files";

                // Get Display Name
                app.DisplayName = GetXmlNodeText(root, nsManager, "/default:Package/default:Properties/default:DisplayName");
                // Values starting with ms-resource: are indirect strings. They are swapped for the
                // cached text from the MRT registry cache, or left as the raw reference if that
                // lookup fails.
                if (!string.IsNullOrEmpty(app.DisplayName) && IsResourceReference(app.DisplayName))
                {
                    app.DisplayName = ResolveResourceName(app.ProgramId, programFilesPath, app.DisplayName);
                }

                // Get Publisher
                app.PublisherDisplayName = GetXmlNodeText(root, nsManager, "/default:Package/default:Properties/default:PublisherDisplayName");
                if (!string.IsNullOrEmpty(app.PublisherDisplayName) && IsResourceReference(app.PublisherDisplayName))
                {
                    app.PublisherDisplayName = ResolveResourceName(app.ProgramId, programFilesPath, app.PublisherDisplayName);
                }

                // Get creation date of the installation folder
                app.InstallDate = GetFolderCreatedDate(folderPath);

                // Mark as valid
                app.IsValidApp = true;

                logger.LogDebug($"Processed Store App: {app.DisplayName}, Version: {app.Version}");
            }
            catch (Exception ex)
            {
                logger.LogError(ex, $@"Error processing AppxManifest for: {manifestPath}");
            }
        }

        /// <summary>
        /// Checks if XML node exists in the given document using XPath.
        /// </summary>
        private bool ExistsNode(XmlElement root, XmlNamespaceManager namespaceManager, string xpath)
        {
            // SelectSingleNode returns the first match or null, so the result only says whether at
            // least one node matches.
            XmlNode? node = root.SelectSingleNode(xpath, namespaceManager);
            return node != null;
        }

        /// <summary>
        /// Checks if XML node has a specific attribute.
        /// </summary>
        private bool XmlNodeHasAttribute(XmlElement root, XmlNamespaceManager namespaceManager, string xpath, string attributeName)
        {
            var node = root.SelectSingleNode(xpath, namespaceManager);
            // Returns false both when the XPath matches nothing and when the first match lacks the
            // attribute.
            if (node is XmlElement element && element.HasAttribute(attributeName))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks if VisualElements allows the app to be visible in menu and search.
        /// </summary>
        private bool IsVisibleInApps(XmlElement root, XmlNamespaceManager namespaceManager)
        {
            // Gathers the VisualElements of every Application, not just the first. A package with
            // none of them counts as not visible.
            var visualElements = root.SelectNodes("/default:Package/default:Applications/default:Application/uap:VisualElements", namespaceManager);
            if (visualElements == null || visualElements.Count == 0)
            {
                return false;
            }

            // Return true if any VisualElements node doesn't have AppListEntry equal to none
            foreach (var node in visualElements)
            {
                // One visible entry is enough. For example, two applications where one has
                // AppListEntry="none" and the other has no AppListEntry give true.
                if (node is XmlElement element && !XmlNodeHasAttributeWithValue(element, "AppListEntry", "none"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks if XML element has a specific attribute with a specific value.
        /// </summary>
        private bool XmlNodeHasAttributeWithValue(XmlElement element, string attributeName, string attributeValue)
        {
            // The == comparison is ordinal and case-sensitive, so a value such as "None" is not
            // treated as "none" and the element counts as visible.
            return element.HasAttribute(attributeName) && element.GetAttribute(attributeName) == attributeValue;
        }

        /// <summary>
        /// Saves Windows Store Apps to ScanState and updates registry values.
        /// </summary>
        private void SaveAppsToScanState(List<StoreApp> storeApps, ScanState scanState)
        {
            logger.LogInformation("Saving Windows Store Apps to Scan state...");

            foreach (var app in storeApps)
            {
                // Invalid apps, meaning those skipped or rejected during manifest processing, are
                // left out of both lists.
                if (app.IsValidApp)
                {
                    // Add to Windows Store Apps list
                    scanState.StoreAppList.Add(app);

                    // Records built by GetWmiInstalledStoreAppsList always have a Path beginning
                    // with Appx\, so each of them passes this check.
                    if (!string.IsNullOrEmpty(app.Path))
                    {
                        logger.LogDebug($@"Added registry values for Store App: {app.DisplayName}");
                        // Builds an Uninstall-type entry keyed by app.Path with DisplayName,
                        // DisplayVersion, Publisher and InstallDate values. Null fields are
                        // written as empty strings.
                        RegistryValue regKey = new(RegistryValue.KeyType.Uninstall, app.Path);
                        regKey.AddValue("DisplayName", app.DisplayName ?? string.Empty);
                        regKey.AddValue("DisplayVersion", app.Version ?? string.Empty);
                        regKey.AddValue("Publisher", app.PublisherDisplayName ?? string.Empty);
                        regKey.AddValue("InstallDate", app.InstallDate ?? string.Empty);

                        scanState.RegistryValues.Add(regKey);
                    }

                    logger.LogDebug($@"Saved Store App: {app.DisplayName}, Version: {app.Version}");
                }
            }
        }

        /// <summary>
        /// Gets the creation date of the specified folder and returns it as a formatted string.
        /// </summary>
        /// <param name="folderPath">The path of the folder.</param>
        /// <returns>The creation date of the folder in the format YYYYMMDD.</returns>
        private string? GetFolderCreatedDate(string folderPath)
        {
            try
            {
                var directoryInfo = new DirectoryInfo(folderPath);
                var creationDate = directoryInfo.CreationTime;
                // CreationTime is local time; the custom format gives eight digits ordered year,
                // month, day.
                return creationDate.ToString("yyyyMMdd");
            }
            catch (Exception ex)
            {
                logger.LogError(ex, $"Error retrieving creation date for folder: {folderPath}");
                // Null signals an unreadable date; the caller stores it as-is.
                return null;
            }
        }

        /// <summary>
        /// Retrieves the InnerText of an XML node based on the given XPath.
        /// </summary>
        private string? GetXmlNodeText(XmlElement root, XmlNamespaceManager namespaceManager, string xpath)
        {
            XmlNode? node = root.SelectSingleNode(xpath, namespaceManager);
            // Null when the node is absent; an existing empty element gives an empty string.
            return node?.InnerText;
        }

        /// <summary>
        /// Checks if a value is a resource reference.
        /// </summary>
        private bool IsResourceReference(string value)
        {
            // The prefix test ignores case, so "MS-RESOURCE:x" also counts as a reference.
            return !string.IsNullOrEmpty(value) && value.StartsWith("ms-resource:", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Resolves a resource reference name from the MRT.DEFAULT.CACHE registry.
        /// </summary>
        private string ResolveResourceName(string? programId, string programFilesPath, string resourceName)
        {
            try
            {
                // Without a program id the cache path cannot be built, so the original text is
                // returned unchanged.
                if (string.IsNullOrEmpty(programId) || string.IsNullOrEmpty(resourceName))
                {
                    logger.LogDebug("Program ID or resourceName is null or empty.");
                    return resourceName;
                }

                // Construct the MRT cache path
                string path = $@".DEFAULT\Software\Classes\Local Settings\MrtCache\{programFilesPath.Replace("\\", "%5C")}%5CWindowsApps%5C{programId}%5Cresources.pri";
                logger.LogDebug($"Constructed MRT cache path: {path}");

                // Opens HKEY_USERS in the registry view that matches the process bitness, then the
                // .DEFAULT cache key beneath it.
                RegistryView regView = Environment.Is64BitProcess ? RegistryView.Registry64 : RegistryView.Registry32;
                using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.Users, regView))
                using (RegistryKey? mrtKey = key.OpenSubKey(path))
                {
                    if (mrtKey == null)
                    {
                        logger.LogDebug($"MRT cache not found for Program ID: {programId}");
                        return resourceName;
                    }

                    // Replace is case-sensitive, so only a lowercase ms-resource: prefix is
                    // stripped here, even though IsResourceReference accepted any case.
                    string resourcePattern = resourceName.Replace("ms-resource:", string.Empty);
                    string searchKeySlashes = $@"@{{{programFilesPath}\WindowsApps\{programId}\resources.pri? ms-resource:///resources/{resourcePattern}}}";
                    string searchKeyTripleSlash = $@"@{{{programFilesPath}\WindowsApps\{programId}\resources.pri? ms-resource:///{resourcePattern}}}";
                    string searchKeySingleSlash = $@"@{{{programFilesPath}\WindowsApps\{programId}\resources.pri? ms-resource:{resourcePattern}}}";

                    // Walks exactly two levels of subkeys under the cache key and compares every
                    // value name case-insensitively. The first match with non-empty data wins.
                    foreach (string subKeyName in mrtKey.GetSubKeyNames())
                    {
                        using (RegistryKey? subKey = mrtKey.OpenSubKey(subKeyName))
                        {
                            // Subkeys that cannot be opened are skipped rather than ending the
                            // search.
                            if (subKey == null) continue;

                            foreach (string subSubKeyName in subKey.GetSubKeyNames())
                            {
                                using (RegistryKey? subSubKey = subKey.OpenSubKey(subSubKeyName))
                                {
                                    if (subSubKey == null) continue;

                                    foreach (string valueName in subSubKey.GetValueNames())
                                    {
                                        if (valueName.Equals(searchKeySlashes, StringComparison.OrdinalIgnoreCase) ||
                                            valueName.Equals(searchKeyTripleSlash, StringComparison.OrdinalIgnoreCase) ||
                                            valueName.Equals(searchKeySingleSlash, StringComparison.OrdinalIgnoreCase))
                                        {
                                            string? resolvedName = subSubKey.GetValue(valueName)?.ToString();
                                            // A match whose data is null or empty does not end the
                                            // search, and later candidates are still tried.
                                            if (!string.IsNullOrEmpty(resolvedName))
                                            {
                                                logger.LogDebug($"Resolved resource name: {resolvedName}");
                                                return resolvedName;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Registry access errors are logged and the method falls through to return the
                // unresolved reference.
                logger.LogError(ex, $"Error resolving resource name: {resourceName}");
            }

            return resourceName; // Return the original name if unable to resolve
        }
        #endregion
    }
}
