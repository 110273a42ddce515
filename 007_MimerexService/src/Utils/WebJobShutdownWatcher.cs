/*
 * Calls a supplied action once when the shutdown file named by WEBJOBS_SHUTDOWN_FILE is created or
 * written. The constructor arms a FileSystemWatcher on that file's directory only if the variable
 * is set and the directory exists. Otherwise no events are raised and the action is never called.
 * Dispose stops the watcher.
 */
namespace Mimerex.Service.Utils;

public class WebJobShutdownWatcher : IDisposable
{
    private readonly Action notifyAction;
    private readonly FileSystemWatcher fileSystemWatcher = new();
    private readonly string fileName = string.Empty;
    /// <summary>
    /// Set on the first matching event, so later create or change events for the same file do not
    /// call the action again.
    /// </summary>
    private bool notified;

    public WebJobShutdownWatcher(Action notifyAction)
    {
        this.notifyAction = notifyAction;

        // When running in an Azure WebJob, the shutdown file can be
        // accessed from an environment variable. Locally, the shutdown
        // feature can be tested by defining this environment variable
        // separately.
        string shutdownFile = Environment.GetEnvironmentVariable("WEBJOBS_SHUTDOWN_FILE") ?? string.Empty;
        if (!string.IsNullOrEmpty(shutdownFile))
        {
            string? directory = Path.GetDirectoryName(shutdownFile);
            if (!string.IsNullOrEmpty(directory) && Directory.Exists(directory))
            {
                fileName = Path.GetFileName(shutdownFile) ?? string.Empty;
                fileSystemWatcher.Path = directory;
                fileSystemWatcher.Created += OnFilesChanged;
                fileSystemWatcher.Changed += OnFilesChanged;
                fileSystemWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.CreationTime;
                fileSystemWatcher.IncludeSubdirectories = false;
                fileSystemWatcher.EnableRaisingEvents = true;
            }
        }
    }

    public void Dispose()
    {
        fileSystemWatcher.Dispose();
    }

    private void OnFilesChanged(object sender, FileSystemEventArgs e)
    {
        // Matching is a case-insensitive substring test of the full path against the file name,
        // not an exact path comparison.
        if (!notified && e.FullPath.Contains(fileName, StringComparison.OrdinalIgnoreCase))
        {
            this.notified = true;
            this.notifyAction();
        }
    }
}
