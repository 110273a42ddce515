/*
 * Walks local drives and folders for files whose full paths match wildcard include masks and no
 * exclude mask, and records each one in the shared ScanState. A record holds size, attributes,
 * timestamps, optional prefetch run data and version resource details. ScanDrives and
 * ScanUsersAppDataDir go through the recursive ProcessFolder, while ScanWinVer probes fixed
 * winver.exe paths through ProcessFileWithFolder. Both routes call EnsureFolderInMap to register
 * the containing folder in ScanState.FolderMap, then ProcessFile, which appends the file to that
 * folder and adds its path to ScanState.ProcessedFilePaths. GetPathFromUninstallString separately
 * turns an uninstall command into an existing local program directory.
 */
using Mimerex.AgentService.Models.Scan;
using Mimerex.AgentService.Utils;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Mimerex.AgentService.Services.Implementations
{
    public class FileService(ILogger<FileService> logger) : ServiceBase(logger), IFileService
    {
        /// <summary>
        /// Built once when the type is first used, so each culture-name lookup scans a cached list
        /// instead of enumerating cultures again.
        /// </summary>
        private static readonly List<CultureInfo> AllCultures = CultureInfo.GetCultures(CultureTypes.AllCultures).ToList();

        // Scan all local disks
        public void ScanDrives(ScanState scanState, string? swInclude, string? swExclude)
        {
            logger.LogInformation("Detecting drives...");
            // Masks are ';'-separated and matched by IsMatch against the whole path, so
            // "*.exe;*\winver.exe" gives two masks; a null include list falls back to every .exe
            // file, a null exclude list to none.
            var fileMasks = swInclude?.Split(';').ToList() ?? ["*.exe"];
            var excludeFileMasks = swExclude?.Split(';').ToList() ?? [];

            // Only the drives already placed in LocalLogicalDiskMap are scanned; each is walked
            // recursively from its root directory.
            foreach (var (_, drive) in scanState.LocalLogicalDiskMap)
            {
                logger.LogDebug("Detecting drive {drive}.", drive.Name);
                var drivePath = drive.RootDirectory.FullName;
                ProcessFolder(drivePath, fileMasks, excludeFileMasks, true, scanState);
                logger.LogDebug("Detection of drive {drive} finished.", drive.Name);
            }
        }

        // Process folder
        public void ProcessFolder(string folderPath, List<string> includeFileMask, List<string> excludeFileMask, bool recursive, ScanState scanState)
        {
            logger.LogDebug($"Processing folder: {folderPath}");

            // Skip excluded folders
            if (excludeFileMask.Any(mask => IsMatch(folderPath, mask)))
            {
                logger.LogDebug($"Folder excluded: {folderPath}");
                return;
            }

            try
            {
                // Process files in the subfolder
                var files = Directory.GetFiles(folderPath);
                foreach (var file in files)
                {
                    // Exclusion wins over inclusion: a file matching both an exclude and an
                    // include mask is skipped.
                    if (excludeFileMask.Any(mask => IsMatch(file, mask)))
                    {
                        logger.LogDebug($"File excluded: {file}");
                        continue;
                    }
                    // If we didn't get exe mask, we are running specific file search (for example winver.exe) - skip others
                    if (!includeFileMask.Any(mask => IsMatch(file, mask)))
                    {
                        continue;
                    }
                    logger.LogDebug($"Processing file: {file}");
                    // The folder is registered only once a matching file is found, so folders with
                    // no matching files never enter FolderMap.
                    var folder = EnsureFolderInMap(folderPath, scanState);
                    ProcessFile(folder, file, scanState);
                }

                // Process subfolders recursively
                if (recursive)
                {
                    var subFolders = Directory.GetDirectories(folderPath);
                    foreach (var subFolder in subFolders)
                    {
                        // Excluded subfolders are filtered here so no recursive call or log entry
                        // is made for them.
                        if (excludeFileMask.Any(mask => IsMatch(subFolder, mask)))
                        {
                            logger.LogDebug($"Subfolder excluded: {subFolder}");
                            continue;
                        }
                        // Each recursive call has its own try/catch, so a subfolder that cannot be
                        // read only ends that subfolder's walk.
                        ProcessFolder(subFolder, includeFileMask, excludeFileMask, recursive, scanState);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from GetFiles or GetDirectories abandons the rest of this folder;
                // access denial is logged at information level because protected folders are
                // routinely hit during a drive scan.
                if (ex is UnauthorizedAccessException)
                {
                    logger.LogInformation(ex.Message);
                    return;
                }
                logger.LogError($"Error processing folder {folderPath}: {ex.Message}");
            }
        }

        // Process file
        public void ProcessFile(Folder folder, string filePath, ScanState scanState, PrefetchFile? prefetchFile = null)
        {
            logger.LogDebug("Processing file: {filePath}", filePath);

            // Skip if folder doesn't exist
            if (!Directory.Exists(folder.Path))
            {
                logger.LogDebug("Folder does not exist: {folderPath}", folder.Path);
                return;
            }
            // Skip if the file has already been processed
            if (scanState.ProcessedFilePaths.Contains(filePath.ToLower()))
            {
                logger.LogDebug("File already processed: {filePath}", filePath);
                return;
            }
            try
            {
                var fileInfo = new FileInfo(filePath);
                if (!fileInfo.Exists)
                {
                    logger.LogDebug("File does not exist: {filePath}", filePath);
                    return;
                }

                var file = new Models.Scan.File
                {
                    Filename = fileInfo.Name,
                    Size = fileInfo.Length,
                    Attributes = fileInfo.Attributes,
                    Created = fileInfo.CreationTime,
                    Modified = fileInfo.LastWriteTime,
                    Accessed = fileInfo.LastAccessTime
                };

                // Run time and run count are only filled when prefetch data is supplied; otherwise
                // they keep their defaults.
                if (prefetchFile != null)
                {
                    file.LastRun = prefetchFile.LastRunTime;
                    file.RunCount = prefetchFile.RunCount;
                }

                logger.LogDebug($"File processed successfully: {filePath}");

                // Extract version info in separate try-catch (may fail for locked files)
                try
                {
                    logger.LogDebug("Extracting version info for file {filePath}...", filePath);
                    var versionInfo = FileVersionInfo.GetVersionInfo(filePath);
                    if (versionInfo != null)
                    {
                        // A version model is attached only when the resource holds at least one
                        // non-blank string or one non-zero number; files without any keep
                        // FileVersionInfo unset.
                        var hasStrings =
                            !string.IsNullOrWhiteSpace(versionInfo.Comments) ||
                            !string.IsNullOrWhiteSpace(versionInfo.CompanyName) ||
                            !string.IsNullOrWhiteSpace(versionInfo.FileDescription) ||
                            !string.IsNullOrWhiteSpace(versionInfo.FileVersion) ||
                            !string.IsNullOrWhiteSpace(versionInfo.InternalName) ||
                            !string.IsNullOrWhiteSpace(versionInfo.LegalCopyright) ||
                            !string.IsNullOrWhiteSpace(versionInfo.LegalTrademarks) ||
                            !string.IsNullOrWhiteSpace(versionInfo.OriginalFilename) ||
                            !string.IsNullOrWhiteSpace(versionInfo.PrivateBuild) ||
                            !string.IsNullOrWhiteSpace(versionInfo.ProductName) ||
                            !string.IsNullOrWhiteSpace(versionInfo.ProductVersion) ||
                            !string.IsNullOrWhiteSpace(versionInfo.SpecialBuild);

                        var hasNumericValues =
                            versionInfo.FileMajorPart != 0 ||
                            versionInfo.FileMinorPart != 0 ||
                            versionInfo.FileBuildPart != 0 ||
                            versionInfo.FilePrivatePart != 0 ||
                            versionInfo.ProductMajorPart != 0 ||
                            versionInfo.ProductMinorPart != 0 ||
                            versionInfo.ProductBuildPart != 0 ||
                            versionInfo.ProductPrivatePart != 0;

                        if (hasStrings || hasNumericValues)
                        {
                            // Two 16-bit parts are packed into one 32-bit value, high part first.
                            // For version 10.0.19041.1, FileVersionMajor is (10 << 16) | 0 =
                            // 655360 and FileVersionMinor is (19041 << 16) | 1 = 1247870977.
                            var fileVersionMajor = (uint)((versionInfo.FileMajorPart << 16) | (versionInfo.FileMinorPart & 0xFFFF));
                            var fileVersionMinor = (uint)((versionInfo.FileBuildPart << 16) | (versionInfo.FilePrivatePart & 0xFFFF));
                            var productVersionMajor = (uint)((versionInfo.ProductMajorPart << 16) | (versionInfo.ProductMinorPart & 0xFFFF));
                            var productVersionMinor = (uint)((versionInfo.ProductBuildPart << 16) | (versionInfo.ProductPrivatePart & 0xFFFF));

                            file.FileVersionInfo = new FileVersionInfoModel
                            {
                                Comments = NullIfEmpty(versionInfo.Comments),
                                CompanyName = NullIfEmpty(versionInfo.CompanyName),
                                FileDescription = NullIfEmpty(versionInfo.FileDescription),
                                FileVersion = NullIfEmpty(versionInfo.FileVersion),
                                InternalName = NullIfEmpty(versionInfo.InternalName),
                                LegalCopyright = NullIfEmpty(versionInfo.LegalCopyright),
                                LegalTrademarks = NullIfEmpty(versionInfo.LegalTrademarks),
                                OriginalFilename = NullIfEmpty(versionInfo.OriginalFilename),
                                PrivateBuild = NullIfEmpty(versionInfo.PrivateBuild),
                                ProductName = NullIfEmpty(versionInfo.ProductName),
                                ProductVersion = NullIfEmpty(versionInfo.ProductVersion),
                                SpecialBuild = NullIfEmpty(versionInfo.SpecialBuild),
                                Language = GetCultureIdFromDisplayName(versionInfo.Language),
                                FileVersionMajor = fileVersionMajor,
                                FileVersionMinor = fileVersionMinor,
                                ProductVersionMajor = productVersionMajor,
                                ProductVersionMinor = productVersionMinor
                            };
                            logger.LogDebug($"Version info extracted for file: {filePath}");
                        }
                        else
                        {
                            logger.LogDebug($"No version metadata present for file: {filePath}; skipping FileVersionInfo assignment.");
                        }
                    }
                    else
                    {
                        logger.LogDebug($"Failed to extract version info for file: {filePath}");
                    }
                }
                catch (FileNotFoundException e)
                {
                    logger.LogWarning($"File not found while extracting version info: {filePath}. Exception: {e.Message}");
                }

                // The file is appended and its path recorded only after all metadata is gathered,
                // so a failure above leaves neither the folder nor the processed set changed.
                folder?.Files.Add(file);
                scanState.ProcessedFilePaths.Add(filePath);
            }
            catch (Exception ex)
            {
                logger.LogError($"Error processing file {filePath}: {ex.Message}");
            }
        }

        // Ensures the folder is in the FolderMap, creating it if necessary.
        public Folder EnsureFolderInMap(string folderPath, ScanState scanState)
        {
            // An existing entry is reused so all files of one folder land in the same Folder
            // object.
            if (!scanState.FolderMap.TryGetValue(folderPath, out var folder))
            {
                folder = new Folder { Path = folderPath };
                // A missing directory yields a fresh, unregistered Folder; ProcessFile then
                // rejects it through its Directory.Exists check.
                if (Directory.Exists(folder.Path))
                {
                    scanState.FolderMap[folderPath] = folder;
                }
            }

            return folder;
        }

        // Extracts the path from an uninstall string, supporting quoted paths.
        public string? GetPathFromUninstallString(string uninstallString, ScanState scanState)
        {
            // The whole string is tried first, which succeeds only when it is a bare "X:\..." path
            // to an existing file.
            var path = GetPathFromUninstallStringTry(uninstallString, scanState);
            if (!string.IsNullOrEmpty(path))
            {
                return path;
            }
            var startIndex = uninstallString.IndexOf('"');
            if (startIndex == -1)
            {
                return null;
            }

            var endIndex = uninstallString.IndexOf('"', startIndex + 1);
            if (endIndex == -1)
            {
                return null;
            }

            path = uninstallString.Substring(startIndex + 1, endIndex - startIndex - 1);

            return GetPathFromUninstallStringTry(path, scanState);
        }

        // Normalizes a path to its absolute form.
        public string? GetNormalizedPath(string path)
        {
            try
            {
                // Strip exact surrounding quotes only — .Trim('"') would also strip leading/trailing whitespace
                // inside the quotes and any trailing quote characters inside the content.
                if (!string.IsNullOrEmpty(path) && path.StartsWith("\"") && path.EndsWith("\""))
                {
                    path = path.Substring(1, path.Length - 2);
                }
                // DirectoryInfo resolves relative segments against the current directory;
                // Path.GetFullPath is only reached if FullName comes back empty.
                var result = new DirectoryInfo(path)?.FullName;
                if (!string.IsNullOrEmpty(result))
                {
                    return result;
                }
                result = Path.GetFullPath(path);
                if (!string.IsNullOrEmpty(result))
                {
                    return result;
                }
            }
            catch (Exception ex)
            {
                // Invalid characters or malformed paths throw from the constructors above; they
                // are logged and turned into a null result.
                logger.LogError(ex, $"Failed to get normalized path for: {path}");
            }

            return null;
        }

        // https://learn.microsoft.com/en-us/windows/win32/sysinfo/operating-system-version
        // https://learn.microsoft.com/en-us/windows/win32/api/winver/
        public void ScanWinVer(ScanState scanState)
        {
            logger.LogInformation("Scanning Windows version...");

            // Masterdisk
            var windowsArray = new[] { "WINDOWS", "WINNT" };
            // The two folder names and three subfolders give six candidates, such as
            // C:\WINDOWS\System32\winver.exe and C:\WINNT\winver.exe; paths that do not exist
            // return early inside ProcessFile.
            var systemArray = new[] { "\\System", "\\System32", "" };

            foreach (var windowsArrayString in windowsArray)
            {
                foreach (var systemArrayString in systemArray)
                {
                    var filePath = $"{GetMasterSystemDrive()}\\{windowsArrayString}{systemArrayString}\\winver.exe";
                    // These probes bypass the include and exclude masks, so winver.exe is recorded
                    // even when the drive scan uses other masks.
                    ProcessFileWithFolder(filePath, scanState);
                }
            }

            // Additional disks (environment folders)
            var systemFolder = scanState.EnvironmentFolderMap["System"];
            var windowsFolder = scanState.EnvironmentFolderMap["Windows"];

            if (!string.IsNullOrEmpty(systemFolder))
            {
                var filePath = Path.Combine(systemFolder, "winver.exe");
                ProcessFileWithFolder(filePath, scanState);
            }
            if (!string.IsNullOrEmpty(windowsFolder))
            {
                var filePath = Path.Combine(windowsFolder, "winver.exe");
                ProcessFileWithFolder(filePath, scanState);
            }
        }

        /// <summary>
        /// Lets callers that only hold a file path record it: the parent directory is registered
        /// first, then the file is processed under it.
        /// </summary>
        public void ProcessFileWithFolder(string filePath, ScanState scanState, PrefetchFile? prefetchFile = null)
        {
            // Ensure the folder exists in the map
            var folderPath = Path.GetDirectoryName(filePath);
            // A root path or a path without a directory part has no parent folder to register, so
            // nothing is recorded.
            if (string.IsNullOrEmpty(folderPath))
            {
                return;
            }
            var folder = EnsureFolderInMap(folderPath, scanState);

            // Process the file
            ProcessFile(folder, filePath, scanState, prefetchFile);
        }

        // Scans the Users directory for AppData files recursively.
        public void ScanUsersAppDataDir(ScanState scanState)
        {
            logger.LogInformation("Scanning Users' AppData directories...");
            try
            {
                var usersDirectory = $"{GetMasterSystemDrive()}\\Users";
                if (!Directory.Exists(usersDirectory))
                {
                    logger.LogDebug($"Users' folder not found: {usersDirectory}");
                    return;
                }
                // No exclude masks are applied inside AppData\Local.
                var excludeFilesMask = new List<string>();

                // A failure listing the Users folder ends the whole scan through the outer catch;
                // failures inside one profile are caught by ProcessFolder and the loop continues.
                foreach (var userFolder in Directory.GetDirectories(usersDirectory))
                {
                    var runsInLocalAppDataFolder = Path.Combine(userFolder, "AppData", "Local");

                    if (Directory.Exists(runsInLocalAppDataFolder))
                    {
                        logger.LogDebug($"Processing local AppData folder: {runsInLocalAppDataFolder}");
                        ProcessFolder(runsInLocalAppDataFolder, ["*.exe"], excludeFilesMask, true, scanState);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error while scanning Users' AppData directories.");
            }
        }

        // Determines if a given file path belongs to a local disk.
        public bool IsLocalDisk(string? path, ScanState scanState)
        {
            // If path == null or length == 0 -> skip
            if (string.IsNullOrEmpty(path) || scanState.LocalLogicalDiskMap.Count == 0)
            {
                // Unknown cases count as local: an empty path, an empty disk map, or, below, a
                // path without a drive letter all return true.
                return true;
            }
            // Only a leading "X:" form gives a key, upper-cased, so "d:\data" is looked up as "D";
            // UNC paths such as \\server\share have no key.
            var matchingKey = path.Length >= 2 && path[1] == ':' ? path.Substring(0, 1).ToUpper() : null;
            // If there is no matching key (path doesn't start with a valid drive letter) -> skip
            if (string.IsNullOrEmpty(matchingKey))
            {
                return true;
            }

            // Check if the path starts with any of the keys in LocalLogicalDiskMap
            return scanState.LocalLogicalDiskMap.ContainsKey(matchingKey);
        }

        #region Private methods

        // Matches a file path to a wildcard pattern.
        private bool IsMatch(string inputPath, string wildcardPattern)
        {
            // Convert wildcard pattern to regex pattern
            var regexPattern = Regex.Escape(wildcardPattern).Replace("\\*", ".*");
            var regexString = "^" + regexPattern + "$";
            return Regex.IsMatch(inputPath, regexString, RegexOptions.IgnoreCase);
        }

        // Retrieves the system drive of the master system.
        private string? GetMasterSystemDrive()
        {
            var masterDiskDrive = Environment.GetEnvironmentVariable("SystemDrive");

            // Returns "C:" without a trailing separator, so callers add "\\"; Path.Combine("C:",
            // "Users") would give "C:Users", which is relative to that drive's current directory.
            return masterDiskDrive != null ? masterDiskDrive : "C:";
        }

        private string? GetPathFromUninstallStringTry(string path, ScanState scanState)
        {
            // Only absolute paths in the "X:\" form are accepted; quoted text, UNC paths and
            // relative paths give null here.
            if (string.IsNullOrEmpty(path) || path.Length < 3 || !char.IsLetter(path[0]) || path[1] != ':' || path[2] != '\\')
            {
                return null;
            }
            var normalizedPath = GetNormalizedPath(path);
            if (string.IsNullOrEmpty(normalizedPath))
            {
                return null;
            }
            // If file doesn't exists -> skip
            if (!System.IO.File.Exists(normalizedPath))
            {
                return null;
            }
            // If uninstall folder is on a different disk -> skip
            if (!IsLocalDisk(normalizedPath, scanState))
            {
                return null;
            }
            // If uninstall is in Windows directory -> skip
            if (IsWithinWindowsDirectory(normalizedPath, scanState))
            {
                return null;
            }
            // The result is the directory holding the uninstaller, not the uninstaller itself.
            var directoryPath = Path.GetDirectoryName(normalizedPath);
            if (string.IsNullOrEmpty(directoryPath))
            {
                return null;
            }
            // If uninstall directory doesn't exists -> skip
            if (!Directory.Exists(directoryPath))
            {
                return null;
            }
            return directoryPath;
        }

        /// <summary>
        /// Checks if the file path belongs to Windows directory.
        /// </summary>
        private bool IsWithinWindowsDirectory(string path, ScanState scanState)
        {
            // Only the "System" environment folder is compared, as a case-insensitive prefix of
            // the path.
            var result = path.StartsWith(scanState.EnvironmentFolderMap["System"], StringComparison.OrdinalIgnoreCase);

            return result;
        }

        private string? NullIfEmpty(string? value)
        {
            // Whitespace-only values become null and other values are trimmed, so the stored model
            // never holds blank strings.
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            var trimmed = value.Trim();
            return trimmed.Length == 0 ? null : trimmed;
        }

        /// <summary>
        /// The name is compared with each culture's English name, ignoring case; "English (United
        /// States)" matches en-US and returns its LCID 1033, while a blank name, no match or the
        /// invariant culture all return 0.
        /// </summary>
        private int GetCultureIdFromDisplayName(string displayName)
        {
            if (string.IsNullOrWhiteSpace(displayName))
            {
                return 0;
            }

            // Find the culture that matches the DisplayName
            foreach (var culture in AllCultures)
            {
                if (string.Equals(culture.EnglishName, displayName, StringComparison.OrdinalIgnoreCase))
                {
                    // Use LCID for matching Windows API
                    if (culture.Equals(CultureInfo.InvariantCulture)) // LCID = 127, invariant
                    {
                        return 0;
                    }
                    return culture.LCID;
                }
            }

            // Fallback
            return 0;
        }

        #endregion
    }
}
