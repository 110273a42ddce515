/*
 * Finds the executables that Windows shortcut (.lnk) files point to and passes each one to the
 * file service. ScanLinksAsync first stores the scan state, then walks the current desktop, every
 * profile's desktop and Start Menu folders, and the common Start Menu. For each shortcut,
 * ResolveLinkAsync first tries the MSI advertised-shortcut API on the STA scheduler and falls back
 * to the shell shortcut object. The target is then rewritten through ReplaceLinkVariables,
 * CorrectProgramFilesPath and path normalization. Only existing .exe files reach the file service,
 * and each goes under its containing folder.
 */
using Mimerex.AgentService.Models.Scan;
using Mimerex.AgentService.Utils;
using IWshRuntimeLibrary;
using System.Runtime.InteropServices;
using System.Text;
using static Mimerex.AgentService.Services.Implementations.LinkService;
using File = System.IO.File;

namespace Mimerex.AgentService.Services.Implementations;

public class LinkService : ServiceBase, ILinkService
{
    /// <summary>
    /// Sizes for the MSI output buffers. 38 fits a GUID in braced string form, and each buffer is
    /// allocated one larger for the terminator.
    /// </summary>
    public const int MaxFeatureLength = 38;
    public const int MaxGuidLength = 38;
    public const int MaxPathLength = 1024;

    private readonly IFileService fileService;
    /// <summary>
    /// Replaced by the caller's state at the start of each ScanLinksAsync. The path getters and the
    /// file service calls all read this field.
    /// </summary>
    private ScanState scanState = new ScanState();
    /// <summary>
    /// Only the MSI lookup in ResolveLinkAsync runs on this scheduler. The shell fallback runs on
    /// whatever thread the await resumes on.
    /// </summary>
    private readonly StaTaskScheduler StaScheduler = new StaTaskScheduler();

    /// <summary>
    /// Targets are matched against this set after their extension is lowercased, so only .exe files
    /// are kept.
    /// </summary>
    private static readonly HashSet<string> ValidFileExtensions =
    [
        ".exe"
    ];

    /// <summary>
    /// Folders checked under each profile directory. ReplaceLinkVariables also uses these names to
    /// cut a shortcut's path back to its profile root.
    /// </summary>
    private static readonly List<string> ProfileSubfolders =
    [
        "Desktop",
        "Start Menu",
        @"AppData\Roaming\Microsoft\Windows\Start Menu",
        @"AppData\Roaming\Microsoft\Internet Explorer\Quick Launch"
    ];

    /// <summary>
    /// Values returned by MsiGetComponentPath. ResolveLinkAsync accepts a path only when the state
    /// is Local.
    /// </summary>
    public enum InstallState
    {
        NotUsed = -7,            // The component is disabled
        BadConfig = -6,          // The configuration data for this product is corrupt
        Incomplete = -5,         // The installation is suspended or in progress
        SourceAbsent = -4,       // Required source is unavailable
        MoreData = -3,           // Buffer overflow
        InvalidArg = -2,         // Invalid function argument
        Unknown = -1,            // Unrecognized product or feature
        Broken = 0,              // Broken state
        Advertised = 1,          // Advertised feature
        Removed = 1,
        Absent = 2,              // Uninstalled (or action state is absent but feature is not advertised)
        Local = 3,               // Installed on local drive
        Source = 4,              // Running from source; for example, on the network
        Default = 5              // Use default
    }

    public LinkService(ILogger<LinkService> logger, IFileService fileService) : base(logger)
    {
        this.fileService = fileService;
    }

    /// <summary>
    /// Returns 0 when the shortcut is an MSI advertised shortcut, and fills in the product code,
    /// feature and component code.
    /// </summary>
    [DllImport("msi.dll", CharSet = CharSet.Auto)]
    private static extern uint MsiGetShortcutTarget(
        string szShortcutTarget,
        [Out] StringBuilder szProductCode,
        [Out] StringBuilder szFeatureId,
        [Out] StringBuilder szComponentCode);

    /// <summary>
    /// Writes the component's install path into the buffer and returns its install state. The size
    /// is passed by reference.
    /// </summary>
    [DllImport("msi.dll", CharSet = CharSet.Auto)]
    private static extern InstallState MsiGetComponentPath(
        string productCode,
        string componentCode,
        [Out] StringBuilder componentPath,
        ref int componentPathBufferSize);

    /// <summary>
    /// The three roots are scanned in a fixed order, and a root whose map entry is empty is
    /// skipped.
    /// </summary>
    public async Task ScanLinksAsync(ScanState scanState, CancellationToken cancellationToken)
    {
        logger.LogInformation("Scanning Windows links...");

        // This must come before the Get*Path calls below, because they read their roots from the
        // field and not from the parameter.
        this.scanState = scanState;

        string desktopPath = GetCurrentDesktopPath();
        if (!string.IsNullOrEmpty(desktopPath))
            await ProcessLinksInFolderAsync(desktopPath, true, cancellationToken);

        string profilesPath = GetProfilesPath();
        if (!string.IsNullOrEmpty(profilesPath))
            await ProcessProfilesFolderAsync(profilesPath, cancellationToken);

        string commonStartMenuPath = GetCommonStartMenuPath();
        if (!string.IsNullOrEmpty(commonStartMenuPath))
            await ProcessLinksInFolderAsync(commonStartMenuPath, true, cancellationToken);
    }

    /// <summary>
    /// Each directory under the profiles path is combined with each entry of ProfileSubfolders.
    /// Only the combinations that exist are scanned, recursively.
    /// </summary>
    private async Task ProcessProfilesFolderAsync(string profilesPath, CancellationToken cancellationToken)
    {
        logger.LogDebug("Processing profiles folder: " + profilesPath);

        foreach (string profileFolder in Directory.GetDirectories(profilesPath))
        {
            foreach (string profileSubfolder in ProfileSubfolders)
            {
                string profileSubfolderPath = Path.Combine(profileFolder, profileSubfolder);

                if (Directory.Exists(profileSubfolderPath))
                    await ProcessLinksInFolderAsync(profileSubfolderPath, true, cancellationToken);
            }
        }
    }

    /// <summary>
    /// Any exception, whether from enumeration, attributes or a nested call, is logged, and it ends
    /// the processing of this folder and of whatever remained in it.
    /// </summary>
    private async Task ProcessLinksInFolderAsync(string folderPath, bool recursive, CancellationToken cancellationToken)
    {
        logger.LogDebug("Processing links in folder: " + folderPath);

        try
        {
            if (!fileService.IsLocalDisk(folderPath, scanState))
            {
                logger.LogDebug("Skipping folder on non-local disk: " + folderPath);
                return;
            }

            // Only .lnk files directly in this folder are listed here. Subfolders are reached
            // through the explicit recursion below so that reparse points can be skipped.
            foreach (var file in Directory.EnumerateFiles(folderPath, "*.lnk"))
            {
                string? linkTarget = await ResolveLinkAsync(file, cancellationToken);
                if (string.IsNullOrEmpty(linkTarget))
                    continue;

                // The order matters: variables are expanded before the Program Files swap, so that
                // the swap sees a real path. The lowercasing done by ReplaceLinkVariables also
                // happens here.
                linkTarget = ReplaceLinkVariables(file, linkTarget);
                linkTarget = CorrectProgramFilesPath(linkTarget);
                linkTarget = fileService.GetNormalizedPath(linkTarget);
                // Shortcuts whose target does not exist, or that point at documents, folders or
                // other non-.exe files, are dropped.
                if (string.IsNullOrEmpty(linkTarget)
                    || !File.Exists(linkTarget)
                    || !ValidFileExtensions.Contains(Path.GetExtension(linkTarget).ToLower()))
                    continue;

                string? absoluteFolderPath = Path.GetDirectoryName(linkTarget);
                if (string.IsNullOrEmpty(absoluteFolderPath))
                    continue;

                // The file is processed under the folder entry for its own directory, not under
                // the folder that holds the shortcut.
                Folder folder = fileService.EnsureFolderInMap(absoluteFolderPath, scanState);
                fileService.ProcessFile(folder, linkTarget, scanState, null);
            }

            if (recursive)
            {
                foreach (var subFolderPath in Directory.EnumerateDirectories(folderPath))
                {
                    // Junctions and symbolic links are not followed, which keeps the recursion
                    // from looping or leaving the tree.
                    FileAttributes attributes = File.GetAttributes(subFolderPath);
                    if ((attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint)
                    {
                        logger.LogDebug("Skipping reparse point: " + subFolderPath);
                        continue;
                    }

                    await ProcessLinksInFolderAsync(subFolderPath, recursive, cancellationToken);
                }
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error processing folder: " + folderPath);
        }
    }

    /// <summary>
    /// Swaps between the two Program Files folders only when the path contains one and does not
    /// exist. For example, "c:\program files (x86)\app\a.exe" becomes "c:\Program Files\app\a.exe".
    /// The result is not checked here; the caller tests File.Exists.
    /// </summary>
    private string CorrectProgramFilesPath(string path)
    {
        if (path.Contains("Program Files", StringComparison.OrdinalIgnoreCase) && !File.Exists(path))
        {
            if (path.Contains("Program Files (x86)", StringComparison.OrdinalIgnoreCase))
                path = path.Replace("Program Files (x86)", "Program Files", StringComparison.OrdinalIgnoreCase);
            else if (path.Contains("Program Files", StringComparison.OrdinalIgnoreCase))
                path = path.Replace("Program Files", "Program Files (x86)", StringComparison.OrdinalIgnoreCase);
        }

        return path;
    }

    /// <summary>
    /// Returns the MSI component path when there is one. Otherwise it returns the shell shortcut's
    /// TargetPath, or null if both fail. Failures at either stage are logged and do not propagate.
    /// </summary>
    private async Task<string?> ResolveLinkAsync(string linkPath, CancellationToken cancellationToken)
    {
        string? result = await Task.Factory.StartNew(() =>
        {
            try
            {
                var productCode = new StringBuilder(MaxGuidLength + 1);
                var featureId = new StringBuilder(MaxFeatureLength + 1);
                var componentCode = new StringBuilder(MaxGuidLength + 1);

                uint r = MsiGetShortcutTarget(linkPath, productCode, featureId, componentCode);
                // A non-zero result means the shortcut is not an MSI one, so the result stays null
                // and the shell fallback is used.
                if (r == 0)
                {
                    int pathLength = MaxPathLength;
                    var pathSb = new StringBuilder(pathLength);
                    InstallState state = MsiGetComponentPath(productCode.ToString(), componentCode.ToString(), pathSb, ref pathLength);
                    if (state == InstallState.Local)
                        return pathSb?.ToString();
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error resolving MSI link: {linkPath}", linkPath);
            }

            return null;
        }, cancellationToken, TaskCreationOptions.None, StaScheduler);

        string? msiTarget = result;
        // Whitespace counts as no MSI result, so the shell shortcut is also tried.
        if (!string.IsNullOrWhiteSpace(msiTarget))
            return msiTarget;

        try
        {
            // Creates the shell COM object from its class id. CreateShortcut on an existing .lnk
            // path loads that shortcut so that its target can be read.
            Type shellType = Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8"))!;
            WshShell shell = (WshShell)Activator.CreateInstance(shellType)!;
            IWshShortcut link = (IWshShortcut)shell.CreateShortcut(linkPath);

            string? target = link?.TargetPath;

            // Both COM objects are released before returning so their references are not kept
            // until finalization.
            if (link is not null)
                Marshal.FinalReleaseComObject(link);
            Marshal.FinalReleaseComObject(shell);

            return target;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error resolving standard link: {linkPath}", linkPath);
        }

        return null;
    }

    /// <summary>
    /// Lowercases the whole target before substitution, so the returned path is lowercase, apart
    /// from any inserted profile folder.
    /// </summary>
    private string ReplaceLinkVariables(string linkPath, string linkTarget)
    {
        linkTarget = linkTarget.ToLower();

        // %userprofile% is replaced with the profile root that holds the shortcut (its path up to
        // the first of the profile subfolders, such as Desktop or Start Menu), not the profile root
        // of the account running the agent. The remaining variables are expanded from this
        // process's environment.
        if (linkTarget.Contains("%userprofile%"))
        {
            string? profileFolder = ProfileSubfolders.Select(subfolder => linkPath.IndexOf($@"\{subfolder}\", StringComparison.OrdinalIgnoreCase))
                .Where(index => index > 0).Select(index => linkPath[..index]).MinBy(folder => folder.Length);
            if (!string.IsNullOrEmpty(profileFolder))
                linkTarget = linkTarget.Replace("%userprofile%", profileFolder);
        }

        linkTarget = Environment.ExpandEnvironmentVariables(linkTarget);

        return linkTarget;
    }

    /// <summary>
    /// These are looked up by fixed key in the current scan state's folder map.
    /// </summary>
    private string GetProfilesPath() { return scanState.EnvironmentFolderMap["UserProfile"]; }
    private string GetCommonStartMenuPath() { return scanState.EnvironmentFolderMap["CommonStartMenu"]; }
    private string GetCurrentDesktopPath() { return scanState.EnvironmentFolderMap["Desktop"]; }
}
