/*
 * Reads Windows Prefetch data to find executables that have been run and hands each one to the
 * file service along with its prefetch record. ScanProductUsage locates the Prefetch folder and
 * runs an external exporter, found in the application's base directory, that writes an XML report
 * to the temp folder. The XML items are then parsed into PrefetchFile records, and paths that
 * start with a volume prefix are mapped to this machine's administrative shares where a matching
 * file exists. Every stage logs its errors and returns an empty list, null or an error code, so a
 * failure ends in an empty scan instead of an exception.
 */
using Mimerex.AgentService.Models.Scan;
using System.Diagnostics;
using System.Xml;
using File = System.IO.File;

namespace Mimerex.AgentService.Services.Implementations;

public class PrefetchService : ServiceBase, IPrefetchService
{
    private readonly IFileService fileService;

    public PrefetchService(ILogger<PrefetchService> logger, IFileService fileService) : base(logger)
    {
        this.fileService = fileService;
    }

    public void ScanProductUsage(ScanState scanState)
    {
        logger.LogInformation("{ScanProductUsage} - Scanning product usage.", "ScanProductUsage");

        try
        {
            // The Prefetch folder is taken to be under the Windows entry of the environment folder
            // map.
            string prefetchFolderPath = Path.Combine(scanState.EnvironmentFolderMap["Windows"], "Prefetch");
            if (!Directory.Exists(prefetchFolderPath))
            {
                logger.LogDebug("Prefetch folder not found: " + prefetchFolderPath);
                return;
            }

            List<PrefetchFile> prefetchItems = LoadPrefetchFolder(prefetchFolderPath);
            foreach (var prefetchItem in prefetchItems)
            {
                // LoadPrefetchXml already drops items with empty paths; this check is a second
                // guard before handing off.
                if (!string.IsNullOrEmpty(prefetchItem.ProcessPath))
                    fileService.ProcessFileWithFolder(prefetchItem.ProcessPath, scanState, prefetchItem);
            }
        }
        catch (Exception ex)
        {
            logger.LogError("Error scanning product usage: " + ex.Message);
        }
    }

    /// <summary>
    /// Runs the exporter and parses its output. Any non-zero exit code returns an empty list, and a
    /// missing executable (-2) is not logged as a failure.
    /// </summary>
    private List<PrefetchFile> LoadPrefetchFolder(string folderPath)
    {
        logger.LogDebug("Loading Prefetch folder: " + folderPath);

        string tempDir = Path.GetTempPath();

        if (!Directory.Exists(tempDir))
            Directory.CreateDirectory(tempDir);

        // The file name is fixed, so each run overwrites the previous report in the temp folder.
        string xmlFilePath = Path.Combine(tempDir, "prefetch.xml");

        string arguments = $"/sxml \"{xmlFilePath}\" /folder \"{folderPath}\"";
        logger.LogDebug("Running WinPrefetchView.exe " + arguments);

        // The path is relative, so ExecuteHiddenAndWait resolves it against the application base
        // directory.
        int exitCode = ExecuteHiddenAndWait("WinPrefetchView.exe", arguments, out string output);
        logger.LogDebug($"WinPrefetchView.exe exited with code: {exitCode}");

        if (exitCode == 0)
        {
            try
            {
                logger.LogDebug("XML created successfully.");
                return LoadPrefetchXml(xmlFilePath);
            }
            catch (Exception ex)
            {
                logger.LogError("Error reading Prefetch XML file: " + ex.Message);
            }
        }
        else if (exitCode != -2)
        {
            // -2 == executable not found
            logger.LogDebug("Failed to create Prefetch XML. Output: " + output);
        }

        return new List<PrefetchFile>();
    }

    /// <summary>
    /// Parses each item element. Filename and process_path are required, and the other fields fall
    /// back to null or 0. An error in one item is logged and the rest are still read.
    /// </summary>
    private List<PrefetchFile> LoadPrefetchXml(string xmlFilePath)
    {
        logger.LogDebug("Loading Prefetch XML: " + xmlFilePath);

        List<PrefetchFile> items = new List<PrefetchFile>();
        XmlDocument xmlDoc = new XmlDocument();

        try
        {
            xmlDoc.Load(xmlFilePath);
        }
        catch (Exception ex)
        {
            logger.LogError("Error loading XML file '" + xmlFilePath + "': " + ex.Message);
            return items;
        }

        // "//item" matches item elements at any depth in the report.
        XmlNodeList? nodeList = xmlDoc.SelectNodes("//item");
        if (nodeList == null || nodeList.Count == 0)
        {
            logger.LogDebug("No items found in Prefetch XML.");
            return items;
        }

        foreach (XmlNode node in nodeList)
        {
            try
            {
                var filenameNode = node.SelectSingleNode("filename");
                var processPathNode = node.SelectSingleNode("process_path");
                var processExeNode = node.SelectSingleNode("process_exe");
                var runCounterNode = node.SelectSingleNode("run_counter");
                var lastRunTimeNode = node.SelectSingleNode("last_run_time");

                if (filenameNode == null || processPathNode == null)
                {
                    logger.LogDebug("Skipping item due to missing required nodes.");
                    continue;
                }

                // A run counter that is missing or not numeric becomes 0.
                PrefetchFile item = new PrefetchFile
                {
                    Filename = filenameNode.InnerText,
                    ProcessPath = TranslateRemoteVolume(processPathNode.InnerText),
                    ProcessExe = processExeNode?.InnerText,
                    RunCount = int.TryParse(runCounterNode?.InnerText, out var rc) ? rc : 0,
                    LastRunTime = ParseXmlDateTime(lastRunTimeNode?.InnerText)
                };

                if (!string.IsNullOrEmpty(item.ProcessPath))
                    items.Add(item);
            }
            catch (Exception ex)
            {
                logger.LogError("Error processing Prefetch item: " + ex.Message);
            }
        }

        return items;
    }

    /// <summary>
    /// Maps paths such as "\VOLUME{id}\Program Files\a.exe" to "\\HOST\C$\Program Files\a.exe" by
    /// trying each administrative share in turn. The first share holding the file wins; otherwise
    /// the path is returned unchanged.
    /// </summary>
    private string TranslateRemoteVolume(string path)
    {
        if (string.IsNullOrEmpty(path) || !path.StartsWith(@"\VOLUME"))
            return path;

        // The search starts at index 7, just after "\VOLUME", so the volume identifier is cut off
        // and the leading backslash of the rest is kept.
        string remainingPath = path.Substring(path.IndexOf(@"\", 7));

        var remoteVolumes = FindRemoteVolumes();
        foreach (var volume in remoteVolumes)
        {
            string fullPath = Path.Combine(volume, remainingPath.TrimStart('\\'));
            if (File.Exists(fullPath))
                return fullPath;
        }

        // If not found, return the original path
        return path;
    }

    /// <summary>
    /// Checks drive letters C to Z on this machine's own administrative shares and returns those
    /// that are reachable, in letter order.
    /// </summary>
    private List<string> FindRemoteVolumes()
    {
        List<string> volumes = new List<string>();

        for (char drive = 'C'; drive <= 'Z'; drive++)
        {
            string administrativeSharePath = $"\\\\{Environment.MachineName}\\{drive}$";
            if (Directory.Exists(administrativeSharePath))
                volumes.Add(administrativeSharePath);
        }

        return volumes;
    }

    private DateTime? ParseXmlDateTime(string? xmlDateTime)
    {
        if (string.IsNullOrWhiteSpace(xmlDateTime))
            return null;

        // Only the text before the first comma is parsed, using the current culture. Empty or
        // unparsable text gives null.
        string cleanedDateTime = xmlDateTime.Split(',')[0].Trim();
        if (DateTime.TryParse(cleanedDateTime, out DateTime result))
            return result;

        return null;
    }

    /// <summary>
    /// Returns the process exit code, -2 if the executable is missing, or -1 if starting or waiting
    /// throws. Standard output and standard error are merged into output.
    /// </summary>
    private int ExecuteHiddenAndWait(string executablePath, string parameters, out string output)
    {
        output = string.Empty;

        try
        {
            if (!Path.IsPathRooted(executablePath))
            {
                string basePath = AppDomain.CurrentDomain.BaseDirectory;
                executablePath = Path.Combine(basePath, executablePath);
            }

            if (!File.Exists(executablePath))
            {
                logger.LogDebug("Executable not found: " + executablePath);
                return -2;
            }

            var psi = new ProcessStartInfo
            {
                FileName = executablePath,
                Arguments = parameters,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            using (var process = new Process { StartInfo = psi })
            {
                var outputBuilder = new System.Text.StringBuilder();

                // Both streams are read asynchronously into one builder so that neither pipe fills
                // up and blocks the child while WaitForExit runs.
                process.OutputDataReceived += (s, e) => outputBuilder.AppendLine(e.Data);
                process.ErrorDataReceived += (s, e) => outputBuilder.AppendLine(e.Data);

                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

                // WaitForExit with no timeout blocks until the process ends and the redirected
                // streams are drained, so output is complete when it is read.
                process.WaitForExit();
                output = outputBuilder.ToString();
                return process.ExitCode;
            }
        }
        catch (Exception ex)
        {
            logger.LogError("Error executing process '" + executablePath + "': " + ex.Message);
            output = "Error: " + ex.Message;
            return -1;
        }
    }
}
