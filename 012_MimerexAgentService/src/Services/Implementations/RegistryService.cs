/*
 * Collects installed-software entries for a scan. Each subkey of the three uninstall keys becomes
 * a RegistryValue holding all its named values, and is added to scanState.RegistryValues. The
 * folder derived from its UninstallString is then searched for executables through the file
 * service. A failure in one uninstall key is logged and does not stop the other two.
 */
using Microsoft.Win32;
using Mimerex.AgentService.Models.Scan;

namespace Mimerex.AgentService.Services.Implementations;

/// <summary>
/// Reads the installed programs from the uninstall keys of the machine (64- and 32-bit) and of the
/// current user into the scan state, and scans the folder each program's uninstaller stands in.
/// </summary>
public class RegistryService : ServiceBase, IRegistryService
{
    private const string UninstallKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
    private const string UninstallKeyPath32 = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";

    private readonly IFileService fileService;

    public RegistryService(ILogger<RegistryService> logger, IFileService fileService) : base(logger)
    {
        this.fileService = fileService;
    }

    public void ScanRegistry(ScanState scanState)
    {
        logger.LogInformation("{ScanRegistry} - Scanning uninstall keys.", nameof(ScanRegistry));

        ScanUninstallKey(RegistryHive.LocalMachine, UninstallKeyPath, RegistryValue.KeyType.LocalMachine, scanState);
        // This is the 32-bit programs' key, reached by its WOW6432Node path in the 64-bit view.
        ScanUninstallKey(RegistryHive.LocalMachine, UninstallKeyPath32, RegistryValue.KeyType.LocalMachine, scanState);
        ScanUninstallKey(RegistryHive.CurrentUser, UninstallKeyPath, RegistryValue.KeyType.CurrentUser, scanState);
    }

    private void ScanUninstallKey(RegistryHive hive, string keyPath, RegistryValue.KeyType keyType, ScanState scanState)
    {
        try
        {
            // The 64-bit view keeps a 32-bit process from being redirected; on 32-bit Windows it
            // is the only view.
            using var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
            using var uninstallKey = baseKey.OpenSubKey(keyPath, writable: false);
            if (uninstallKey == null)
            {
                logger.LogDebug("Uninstall key not found: {hive}\\{keyPath}", hive, keyPath);
                return;
            }

            foreach (var subKeyName in uninstallKey.GetSubKeyNames())
            {
                using var subKey = uninstallKey.OpenSubKey(subKeyName, writable: false);
                // Null when the subkey vanished after the names were listed.
                if (subKey == null)
                    continue;

                // The type adds the Uninstall flag to the hive flag. The path is relative to the
                // hive, for example SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\<subkey>.
                var registryValue = new RegistryValue(keyType | RegistryValue.KeyType.Uninstall, $@"{keyPath}\{subKeyName}");
                foreach (var valueName in subKey.GetValueNames())
                {
                    // The unnamed default value has no name to report.
                    if (!string.IsNullOrEmpty(valueName))
                        registryValue.AddValue(valueName, subKey.GetValue(valueName));
                }
                scanState.RegistryValues.Add(registryValue);

                // Only a string UninstallString leads to a folder scan; entries without one are
                // still recorded.
                if (subKey.GetValue("UninstallString") is string uninstallString)
                {
                    var folderPath = fileService.GetPathFromUninstallString(uninstallString, scanState);
                    if (!string.IsNullOrEmpty(folderPath))
                        fileService.ProcessFolder(folderPath, ["*.exe"], [], false, scanState);
                }
            }
        }
        catch (Exception ex)
        {
            // Subkeys read before the failure stay in scanState.
            logger.LogError(ex, "{ScanRegistry} - Error while scanning {hive}\\{keyPath}.", nameof(ScanRegistry), hive, keyPath);
        }
    }
}
