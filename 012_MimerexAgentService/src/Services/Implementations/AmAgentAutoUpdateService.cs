/*
 * Checks the server for a newer agent installer and, when one is available, downloads it and runs
 * it silently with msiexec. UpdateAsync drives the whole flow. It asks the REST client for the
 * installer's version string and compares it with the running executable's file version through
 * IsMsiVersionHigherThanAppVersion. It then asks the client to download the installer and finds
 * the file through FileSystemUtils.GetUpdateFolder. Both versions are packed into one long by the
 * two value helpers, so a single numeric comparison decides whether to update. Failures after the
 * version check end in a log entry, while exceptions from the two REST calls reach the caller.
 */
using Mimerex.AgentService.Utils;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace Mimerex.AgentService.Services.Implementations
{
    /// <summary>
    /// The MIMEREX agent auto-update service
    /// </summary>
    public class AmAgentAutoUpdateService : ServiceBase, IAmAgentAutoUpdateService
    {       
        /// <summary>
        /// Supplies both the version lookup and the installer download.
        /// </summary>
        private readonly IRestApiClient restApiClient;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="restApiClient"></param>
        public AmAgentAutoUpdateService(
            ILogger<AmAgentAutoUpdateService> logger,
            IRestApiClient restApiClient)
            : base(logger)
        {
            this.restApiClient = restApiClient;
        }

        /// <summary>
        /// Install updateif new version is available at the server. 
        /// </summary>
        /// <returns></returns>
        public async Task UpdateAsync(CancellationToken cancellationToken)
        {
            logger.LogTrace("");
            
            //check if new version is present at the server
            var msiVersion = await restApiClient.GetAgentVersionAsync(cancellationToken);

            logger.LogInformation("{Update} - The new version has been checked: {msiVersion}", nameof(UpdateAsync), msiVersion);

            // An empty string or "0.0.0" means the server has no installer, so no comparison or
            // download takes place.
            if (string.IsNullOrEmpty(msiVersion) || msiVersion == "0.0.0") 
            {
                logger.LogWarning("{Update} - Asset Agent MSI was not found.", nameof(UpdateAsync));
            }
            else if (IsMsiVersionHigherThanAppVersion(msiVersion))
            {
                //download the new version
                var isDownloaded = await restApiClient.GetInstallerAsync(cancellationToken);

                // The download call only reports success as a bool; the installer's location is
                // taken from the update folder afterwards.
                if (isDownloaded)
                {
                    // install the new version
                    FileSystemUtils.GetUpdateFolder(out string updateFilesFolder, out string installerPath);

                    // A successful download whose file is not at the expected path is only logged
                    // as a warning.
                    if (File.Exists(installerPath))
                    {
                        // The msiexec switches work as follows: /i installs the package and /lv*
                        // writes a verbose log of all messages into the update folder. /qn runs
                        // without any UI and /norestart suppresses a reboot, so the update runs
                        // unattended.
                        var args = $"/i \"{installerPath}\" /lv* \"{updateFilesFolder}\\AMAgent_MSI_upgrade.log\" /qn /norestart";

                        var processStartInfo = new ProcessStartInfo()
                        {
                            FileName = "msiexec",
                            Arguments = args,
                            WindowStyle = ProcessWindowStyle.Hidden,
                            CreateNoWindow = true,
                            UseShellExecute = false

                        };

                        // Only starting and waiting for the installer is guarded; an exception
                        // here is logged and the method returns normally.
                        try
                        {
                            using (var process = Process.Start(processStartInfo))
                            {
                                if (process == null)
                                {
                                    logger.LogError("{Update} - Process is null.", nameof(UpdateAsync));
                                    return;
                                }

                                // Blocks the current thread until msiexec ends so its exit code
                                // can be read; the cancellation token does not interrupt this
                                // wait.
                                process.WaitForExit();

                                // Any nonzero exit code is treated as a failed installation.
                                if (process.ExitCode != 0)
                                {                                   
                                    logger.LogError("{Update} - MSI installation failed with exit code: {ExitCode}", nameof(UpdateAsync), process.ExitCode);
                                    return;
                                }

                                logger.LogInformation("{Update} - MIMEREX Asset Management Agent was updated.", nameof(UpdateAsync));
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.LogError(ex, "{Update} - Installation ended with an error.", nameof(UpdateAsync));
                        }
                    }
                    else 
                    {
                        logger.LogWarning("{Update} - Update folder does not exist.", nameof(UpdateAsync));
                    }
                }
                else
                {
                    logger.LogWarning("{Update} - MIMEREX Asset Management Agent update failed.", nameof(UpdateAsync));
                }
            }
            else 
            {
                logger.LogInformation("{Update} - Newest version of MIMEREX Asset Management Agent is installed. No update is required.", nameof(UpdateAsync));
            }
        }

        /// <summary>
        /// Returns true only when both packed values are nonzero and the server's is strictly
        /// greater. Equal versions, an unparsable server string or an unknown process path all give
        /// false, so no update runs.
        /// </summary>
        private bool IsMsiVersionHigherThanAppVersion(string msiVersion)
        {
            var msiVersionValue = GetMsiVersionValue(msiVersion);
            var appVersionValue = GetAppVersionvalue();

            if (msiVersionValue == 0 || appVersionValue == 0)
            {
                logger.LogWarning("{Update} - Version value is 0. MSI: {msiValue}, App: {appValue}", nameof(IsMsiVersionHigherThanAppVersion), msiVersionValue, appVersionValue);
                return false;
            }
            return msiVersionValue > appVersionValue;
        }

        /// <summary>
        /// Packs the running executable's file version as major&lt;&lt;32 + minor&lt;&lt;16 +
        /// build, ignoring the revision so it lines up with the three-part server version; returns
        /// 0 when the process path is unavailable.
        /// </summary>
        private long GetAppVersionvalue()
        {
            var appFullPath = Environment.ProcessPath;

            if (string.IsNullOrEmpty(appFullPath))
            {
                return 0;
            }

            var fileVersion = FileVersionInfo.GetVersionInfo(appFullPath);

            // For file version 2.5.10 this gives 2*4294967296 + 5*65536 + 10 = 8590262282;
            // ordering stays correct while minor and build are below 65536.
            return fileVersion.FileBuildPart + ((long)fileVersion.FileMinorPart << 16) + ((long)fileVersion.FileMajorPart << 32);
        }

        private long GetMsiVersionValue(string version)
        {
            if (string.IsNullOrEmpty(version))
            {
                return 0;
            }

            var parts = version.Split('.');
            if (parts.Length == 3 &&
               long.TryParse(parts[0], out long major) &&
               long.TryParse(parts[1], out long minor) &&
               long.TryParse(parts[2], out long patch))
            {
                return patch + (minor << 16) + (major << 32);
            }
            return 0;
        }
    }
}
