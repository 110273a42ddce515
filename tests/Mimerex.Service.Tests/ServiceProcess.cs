using System.Collections.Concurrent;
using System.Diagnostics;

namespace Mimerex.Service.Tests;

/// <summary>
/// The service started as its user starts it: its own process in its project folder, so it reads
/// its appsettings.json; the connection string and other settings are given as arguments.
/// </summary>
public sealed class ServiceProcess : IDisposable
{
    private readonly Process process;

    public ConcurrentQueue<string> Lines { get; } = new();

    public ServiceProcess(string connectionString, params string[] args)
    {
        var info = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = Paths.ServiceFolder,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        info.ArgumentList.Add(Paths.ServiceDll);
        info.ArgumentList.Add("--ConnectionStrings:Db=" + connectionString);
        foreach (var arg in args)
            info.ArgumentList.Add(arg);

        process = new Process { StartInfo = info };
        process.OutputDataReceived += (_, e) => { if (e.Data != null) Lines.Enqueue(e.Data); };
        process.ErrorDataReceived += (_, e) => { if (e.Data != null) Lines.Enqueue(e.Data); };
        process.Start();
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
    }

    public bool HasExited => process.HasExited;

    /// <summary>The first line holding the text, or null when none came within the time.</summary>
    public string? WaitForLine(string text, TimeSpan timeout)
    {
        var deadline = DateTime.UtcNow + timeout;
        while (DateTime.UtcNow < deadline)
        {
            var line = Lines.FirstOrDefault(l => l.Contains(text));
            if (line != null)
                return line;
            if (process.HasExited)
                break;
            Thread.Sleep(100);
        }
        return Lines.FirstOrDefault(l => l.Contains(text));
    }

    public string Output => string.Join(Environment.NewLine, Lines);

    public void Dispose()
    {
        try { process.Kill(true); process.WaitForExit(5000); } catch (InvalidOperationException) { }
        process.Dispose();
    }
}
