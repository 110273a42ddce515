/*
 * File-system scanning that fills a shared ScanState: drives and folders are walked with include
 * and exclude masks, and the matching files are recorded under their folders. It also resolves
 * paths from uninstall strings, checks whether a path is on a local disk, and scans the Windows
 * version and user AppData folders.
 */
using Mimerex.AgentService.Models.Scan;

namespace Mimerex.AgentService.Services;

public interface IFileService
{
    void ScanDrives(ScanState scanState, string swInclude, string swExcludeScanState);

    void ProcessFolder(string folderPath, List<string> includeFileMask, List<string> excludeFileMask, bool recursive, ScanState scanState);

    void ProcessFile(Folder folder, string filePath, ScanState scanState, PrefetchFile prefetchFile = null);

    string GetPathFromUninstallString(string uninstallString, ScanState scanState);

    string GetNormalizedPath(string path);

    void ScanWinVer(ScanState scanState);

    void ScanUsersAppDataDir(ScanState scanState);

    bool IsLocalDisk(string path, ScanState scanState);

    Folder EnsureFolderInMap(string folderPath, ScanState scanState);

    void ProcessFileWithFolder(string filePath, ScanState scanState, PrefetchFile prefetchFile = null);
}
