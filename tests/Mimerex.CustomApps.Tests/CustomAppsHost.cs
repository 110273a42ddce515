/*
 * Builds a throwaway environment for the custom apps tests. It finds the repository root by
 * walking up to the folder that holds Database, and applies the schema into a temporary data
 * folder with a one-off SQL server process. It then starts that server on a free loopback port,
 * and starts the web service with the resulting connection string, waiting until each one answers.
 * Dispose stops the web service first, then the server, and deletes the data folder.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Xunit;
using Microsoft.Data.SqlClient;

namespace Mimerex.CustomApps.Tests;

/// <summary>
/// Starts the SQL Server stand-in (stubs/SqlServer) with the product's schema (Database/), then the
/// custom apps web service (020) as a child process on a free port of 127.0.0.1, pointed at it.
/// </summary>
public sealed class CustomAppsHost : IDisposable
{
    readonly Process sqlServer, webService;
    readonly string dataFolder;
    public string ConnectionString { get; }
    public HttpClient Client { get; }

    public CustomAppsHost()
    {
        var baseDir = new DirectoryInfo(AppContext.BaseDirectory);
        // The output folder's parent is the build configuration, for example Debug for
        // bin/Debug/net10.0. It is reused to find the other projects' outputs.
        var configuration = baseDir.Parent!.Name;
        var root = baseDir;
        while (root != null && !Directory.Exists(Path.Combine(root.FullName, "Database"))) root = root.Parent;
        var sqlDll = Environment.GetEnvironmentVariable("MIMEREX_SQLSERVER_DLL")
            ?? Path.Combine(root!.FullName, "stubs", "SqlServer", "bin", configuration, "net10.0", "SqlServer.dll");
        var webDll = Path.Combine(root!.FullName, "020_MimerexCustomAppsWebService", "bin", configuration, "net10.0", "Mimerex.CustomApps.WebService.dll");
        dataFolder = Path.Combine(Path.GetTempPath(), "mimerex-customapps-test-" + Guid.NewGuid().ToString("N"));

        // The apply run is bounded at two minutes, and its exit code is not checked before the
        // server is started on the same data folder.
        using (var apply = Start(sqlDll, null, "--data", dataFolder, "--apply", Path.Combine(root.FullName, "Database"), "--db", "Mimerex"))
            apply.WaitForExit(120_000);

        var sqlPort = FreePort();
        sqlServer = Start(sqlDll, null, "--port", sqlPort.ToString(), "--data", dataFolder);
        WaitFor(() => { using var c = new TcpClient(); c.Connect(IPAddress.Loopback, sqlPort); return true; }, sqlServer);
        ConnectionString = $"Server=127.0.0.1,{sqlPort};Database=Mimerex;User Id=sa;Password=stand-in;Encrypt=False;TrustServerCertificate=True";

        var webPort = FreePort();
        webService = Start(webDll, Path.Combine(root.FullName, "020_MimerexCustomAppsWebService"), "--urls", $"http://127.0.0.1:{webPort}");
        Client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{webPort}/"), Timeout = TimeSpan.FromSeconds(60) };
        WaitFor(() => { Client.GetAsync("").GetAwaiter().GetResult(); return true; }, webService);
    }

    Process Start(string dll, string workingDirectory, params string[] args)
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        if (workingDirectory != null) start.WorkingDirectory = workingDirectory;
        // ConnectionString is set only after the SQL server starts, so only the web service
        // receives ConnectionStrings__Db.
        if (ConnectionString != null) start.Environment["ConnectionStrings__Db"] = ConnectionString;
        start.ArgumentList.Add(dll);
        foreach (var arg in args) start.ArgumentList.Add(arg);
        var process = Process.Start(start)!;
        // Output is read asynchronously and discarded, so a full pipe cannot stall the child
        // process.
        process.OutputDataReceived += (_, _) => { };
        process.ErrorDataReceived += (_, _) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return process;
    }

    static int FreePort()
    {
        // Binding to port 0 lets the system pick a free port, which is read and then released for
        // the child process to bind.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    static void WaitFor(Func<bool> probe, Process process)
    {
        // The probe is retried every 200 ms. Once 60 seconds pass or the process has exited, the
        // probe's exception reaches the caller.
        var deadline = DateTime.UtcNow.AddSeconds(60);
        while (true)
        {
            try
            {
                if (probe()) return;
            }
            catch (Exception) when (DateTime.UtcNow < deadline && !process.HasExited)
            {
                Thread.Sleep(200);
            }
        }
    }

    public object Scalar(string sql, params (string Name, object Value)[] parameters)
    {
        using var connection = new SqlConnection(ConnectionString);
        connection.Open();
        using var command = new SqlCommand(sql, connection);
        foreach (var (name, value) in parameters) command.Parameters.AddWithValue(name, value);
        return command.ExecuteScalar();
    }

    public void Dispose()
    {
        Client.Dispose();
        SqlConnection.ClearAllPools();
        // The web service is stopped before the SQL server it uses. Kill(true) also ends their
        // child processes, and an InvalidOperationException is ignored.
        foreach (var process in new[] { webService, sqlServer })
        {
            try { process.Kill(true); process.WaitForExit(5000); } catch (InvalidOperationException) { }
            process.Dispose();
        }
        try { Directory.Delete(dataFolder, true); } catch (IOException) { }
    }
}
