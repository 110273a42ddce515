/*
 * Takes a software inventory by filling one ScanState through a fixed sequence of collectors and
 * then shaping it into osVersionInfoEx, registryList and fileList. Fixed drives and special folder
 * paths are mapped before any collector runs. Prefetch usage, the registry and store apps are
 * always scanned. A full scan adds a drive file scan with the include and exclude filters, and a
 * quick scan instead adds links, the Windows version scan and per-user AppData. If the folder map
 * is still empty after the registry step, the scan stops there and returns an empty dictionary.
 */
using Mimerex.AgentService.Models.RestApiModels;
using Mimerex.AgentService.Models.Scan;
using Mimerex.AgentService.Utils;
using Microsoft.Extensions.Logging;
using System.Management;
using System.Text.Json;

namespace Mimerex.AgentService.Services.Implementations
{
    public class ScanSwService : ServiceBase, IScanSwService
    {
        private readonly IWmiService wmiService;
        private readonly IPrefetchService prefetchService;
        private readonly IFileService fileService;
        private readonly IRegistryService registryService;
        private readonly ILinkService linkService;
        private readonly IStoreAppService storeAppService;

        public ScanSwService(ILogger<ScanSwService> logger,
                         IWmiService wmiService,
                         IPrefetchService prefetchService,
                         IFileService fileService,
                         IRegistryService registryService,
                         ILinkService linkService,
                         IStoreAppService storeAppService)
            : base(logger)
        {
            this.wmiService = wmiService;
            this.prefetchService = prefetchService;
            this.fileService = fileService;
            this.registryService = registryService;
            this.linkService = linkService;
            this.storeAppService = storeAppService;
        }

        /// <summary>
        /// Returns an empty dictionary rather than null on the early exit, so ScanService still
        /// adds a software section in that case.
        /// </summary>
        public async Task<Dictionary<string, object?>?> ScanAsync(ScanSettings scanSettings, CancellationToken cancellationToken)
        {
            logger.LogInformation("{Scan} - Starting: swFull = {swFull}, swExclude = {swExclude}, swInclude = {swInclude}.",
                                  nameof(ScanAsync), scanSettings.SwFull, scanSettings.SwExclude?.ToString(), scanSettings.SwInclude?.ToString());

            var scanState = new ScanState();

            // A false setting leaves the ScanState default in place, and all later branches read
            // scanState.SwFull rather than the settings.
            if (scanSettings.SwFull)
                scanState.SwFull = true;

            MapLocalDiskDrives(scanState);

            MapEnvironmentFolderPaths(scanState);

            prefetchService.ScanProductUsage(scanState);

            if (scanState.SwFull)
                fileService.ScanDrives(scanState, scanSettings.SwInclude, scanSettings.SwExclude);

            registryService.ScanRegistry(scanState);

            // Returns before the quick-scan and store-app steps, discarding any registry values
            // already collected.
            if (scanState.FolderMap.Count == 0)
                return new Dictionary<string, object?>();

            // The cancellation token reaches only the link scan.
            if (!scanState.SwFull)
                await linkService.ScanLinksAsync(scanState, cancellationToken);

            if (!scanState.SwFull)
                fileService.ScanWinVer(scanState);

            if (!scanState.SwFull)
                fileService.ScanUsersAppDataDir(scanState);

            storeAppService.ScanStoreApps(scanState);

            // Only writes debug log lines, so it changes no state and does not affect the returned
            // data.
            CheckData(scanState);

            var returnValue = new Dictionary<string, object?>
            {
                ["osVersionInfoEx"] = GetOsVersionInfo(),
                ["registryList"] = ProcessRegistry(scanState),
                ["fileList"] = ProcessFiles(scanState)
            };

            return returnValue;
        }

        #region Processing
        /// <summary>
        /// Fills keys named after OSVERSIONINFOEX fields. Major, minor and build numbers and the
        /// platform come from Environment.OSVersion, while the service pack, suite mask and product
        /// type come from the first Win32_OperatingSystem result from WMI.
        /// </summary>
        private Dictionary<string, object?> GetOsVersionInfo()
        {
            logger.LogInformation("{GetOsVersionInfo} - Getting OS version info...", nameof(GetOsVersionInfo));

            var osInfo = new Dictionary<string, object?>();

            var os = Environment.OSVersion;

            osInfo["dwOSVersionInfoSize"] = 156;
            osInfo["dwMajorVersion"] = os.Version.Major;
            osInfo["dwMinorVersion"] = os.Version.Minor;
            osInfo["dwBuildNumber"] = os.Version.Build;
            // Casts PlatformID to its numeric value, so for example Win32NT becomes 2.
            osInfo["dwPlatformId"] = (uint)os.Platform;

            var results = wmiService.ScanSpecificWmiClass("Win32_OperatingSystem", "root\\cimv2");
            // If WMI returns nothing or the first entry is not a dictionary, the five WMI-based
            // keys are left out rather than set to defaults.
            var dict = results.FirstOrDefault() as Dictionary<string, object?>;

            if (dict != null)
            {
                osInfo["szCSDVersion"] = dict.TryGetValue("CSDVersion", out var csd) ? csd?.ToString() ?? string.Empty : string.Empty;
                // A missing key gives 0, Convert.ToInt16 turns a null value into 0, and a value
                // above 32767 throws OverflowException.
                osInfo["wServicePackMajor"] = dict.TryGetValue("ServicePackMajorVersion", out var spMaj) ? (int)Convert.ToInt16(spMaj) : 0;
                osInfo["wServicePackMinor"] = dict.TryGetValue("ServicePackMinorVersion", out var spMin) ? (int)Convert.ToInt16(spMin) : 0;
                osInfo["wSuiteMask"] = dict.TryGetValue("SuiteMask", out var suite) ? Convert.ToInt32(suite) : 0;
                osInfo["wProductType"] = dict.TryGetValue("ProductType", out var prodType) ? Convert.ToInt32(prodType) : 0;
            }

            return osInfo;
        }

        private void MapLocalDiskDrives(ScanState scanState)
        {
            logger.LogInformation("{MapLocalDiskDrives} - Mapping local disk drives...", nameof(MapLocalDiskDrives));

            var allDrives = DriveInfo.GetDrives();
            foreach (var drive in allDrives)
            {
                // Only fixed drives are kept, keyed by upper-case drive letter, so C:\ becomes C,
                // and TryAdd keeps the first drive when two share a letter.
                if (drive.DriveType == DriveType.Fixed)
                    scanState.LocalLogicalDiskMap.TryAdd(drive.Name.Substring(0, 1).ToUpper(), drive);
            }
        }

        private void CheckData(ScanState scanState)
        {
            if (scanState.FolderMap.Count == 0 &&
                scanState.RegistryValues.Count == 0)
            {
                logger.LogDebug("No folders or registry values scanned.");
                return;
            }

            if (scanState.FolderMap.Count == 0)
                logger.LogDebug("No folders scanned.");

            if (scanState.RegistryValues.Count == 0)
                logger.LogDebug("No registry values scanned.");
        }

        /// <summary>
        /// Drops folders without files and projects each remaining folder into an anonymous object
        /// holding the folder map key as RootDir, together with its files. Each FileVersionInfo is
        /// copied field by field, or null is emitted when it is absent. The serializer's camel-case
        /// policy later names these properties, since the key conversion leaves anonymous objects
        /// as they are.
        /// </summary>
        private List<object?> ProcessFiles(ScanState scanState)
        {
            logger.LogInformation("{ProcessFiles} - Processing files from folder map...", nameof(ProcessFiles));

            var list = scanState.FolderMap
                .Where(folderEntry => folderEntry.Value.Files.Count != 0)
                .Select(folderEntry => new
                {
                    RootDir = folderEntry.Key,
                    Files = folderEntry.Value.Files.Select(file => new
                    {
                        Filename = file.Filename,
                        Size = file.Size,
                        Attributes = file.Attributes,
                        Created = file.Created,
                        Modified = file.Modified,
                        Accessed = file.Accessed,
                        LastRun = file.LastRun,
                        RunCount = file.RunCount,
                        FileVersionInfo = file.FileVersionInfo != null ? new
                        {
                            Comments = file.FileVersionInfo.Comments,
                            CompanyName = file.FileVersionInfo.CompanyName,
                            FileDescription = file.FileVersionInfo.FileDescription,
                            FileVersion = file.FileVersionInfo.FileVersion,
                            InternalName = file.FileVersionInfo.InternalName,
                            LegalCopyright = file.FileVersionInfo.LegalCopyright,
                            LegalTrademarks = file.FileVersionInfo.LegalTrademarks,
                            OriginalFilename = file.FileVersionInfo.OriginalFilename,
                            PrivateBuild = file.FileVersionInfo.PrivateBuild,
                            ProductName = file.FileVersionInfo.ProductName,
                            ProductVersion = file.FileVersionInfo.ProductVersion,
                            SpecialBuild = file.FileVersionInfo.SpecialBuild,
                            Language = file.FileVersionInfo.Language,
                            FileVersionMajor = file.FileVersionInfo.FileVersionMajor,
                            FileVersionMinor = file.FileVersionInfo.FileVersionMinor,
                            ProductVersionMajor = file.FileVersionInfo.ProductVersionMajor,
                            ProductVersionMinor = file.FileVersionInfo.ProductVersionMinor,
                        } : null,
                    }).ToList()
                })
                .ToList();

            // For two folders holding 3 and 5 files, this logs Total folders: 2 and Total files:
            // 8.
            logger.LogInformation("{ProcessFiles} - File processing finished. Total folders: {FolderCount}, Total files: {FileCount}",
                nameof(ProcessFiles), list.Count, list.Sum(folder => folder.Files.Count));

            // Cast to List<object?> so the result is an IList<object?> that ScanService's
            // ProcessList walks, while the anonymous objects inside are kept unchanged.
            return list.Cast<object?>().ToList();
        }

        /// <summary>
        /// Keeps only registry entries with at least one value, casting Type to int and assigning
        /// each Values collection directly. The typed list is not an IList&lt;object?&gt;, so
        /// ScanService passes it through without key conversion.
        /// </summary>
        private List<RegistryListModel> ProcessRegistry(ScanState scanState)
        {
            logger.LogInformation("{ProcessRegistry} - Processing registry list...", nameof(ProcessRegistry));

            // Gives the same empty list the query below would produce, without running it.
            if (scanState.RegistryValues.Count == 0)
                return new List<RegistryListModel>();

            var registryList = scanState.RegistryValues
                .Where(registryValue => registryValue.Values.Count != 0)
                .Select(registryValue => new RegistryListModel
                {
                    Type = (int)registryValue.Type,
                    Path = registryValue.Path,
                    Values = registryValue.Values
                })
                .ToList();

            logger.LogInformation("{ProcessRegistry} - Registry processing finished.", nameof(ProcessRegistry));

            return registryList;
        }
        #endregion

        #region Folders
        /// <summary>
        /// Records nine special folder paths under fixed names, replacing any earlier values.
        /// GetFolderPath returns an empty string for a folder that does not exist on this system,
        /// and the per-user entries resolve for the account the process runs under.
        /// </summary>
        private void MapEnvironmentFolderPaths(ScanState scanState)
        {
            logger.LogInformation("{MapEnvironmentFolderPaths} - Mapping environment folder paths...", nameof(MapEnvironmentFolderPaths));

            scanState.EnvironmentFolderMap["UserProfile"] = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            scanState.EnvironmentFolderMap["CommonStartMenu"] = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu);
            scanState.EnvironmentFolderMap["Desktop"] = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            scanState.EnvironmentFolderMap["Windows"] = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            scanState.EnvironmentFolderMap["System"] = Environment.GetFolderPath(Environment.SpecialFolder.System);
            scanState.EnvironmentFolderMap["ProgramFiles"] = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            scanState.EnvironmentFolderMap["ProgramFilesX86"] = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            scanState.EnvironmentFolderMap["CommonProgramFiles"] = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
            scanState.EnvironmentFolderMap["CommonProgramFilesX86"] = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86);
        }
        #endregion
    }
}
