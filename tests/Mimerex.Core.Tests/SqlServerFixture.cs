using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Microsoft.Data.SqlClient;

namespace Mimerex.Core.Tests;

/// <summary>Starts the SQL Server stand-in (stubs/SqlServer) on a free port of 127.0.0.1 with a fresh data folder.</summary>
public sealed class SqlServerFixture : IDisposable
{
    readonly Process process;
    readonly string dataFolder;
    public string ConnectionString { get; }

    public SqlServerFixture()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        dataFolder = Path.Combine(Path.GetTempPath(), "mimerex-core-test-" + Guid.NewGuid().ToString("N"));
        var baseDir = new DirectoryInfo(AppContext.BaseDirectory);
        var configuration = baseDir.Parent!.Name;
        var root = baseDir;
        while (root != null && !Directory.Exists(Path.Combine(root.FullName, "stubs", "SqlServer"))) root = root.Parent;
        var dll = Environment.GetEnvironmentVariable("MIMEREX_SQLSERVER_DLL")
            ?? Path.Combine(root!.FullName, "stubs", "SqlServer", "bin", configuration, "net10.0", "SqlServer.dll");
        process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --port {port} --data \"{dataFolder}\"")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        })!;
        var deadline = DateTime.UtcNow.AddSeconds(30);
        while (true)
        {
            try
            {
                using var client = new TcpClient();
                client.Connect(IPAddress.Loopback, port);
                break;
            }
            catch (SocketException) when (DateTime.UtcNow < deadline && !process.HasExited)
            {
                Thread.Sleep(100);
            }
        }
        ConnectionString = $"Server=127.0.0.1,{port};Database=MimerexCoreTests;User Id=sa;Password=stand-in;Encrypt=False;TrustServerCertificate=True";
    }

    public void Execute(string sql)
    {
        using var connection = new SqlConnection(ConnectionString);
        connection.Open();
        using var command = new SqlCommand(sql, connection);
        command.ExecuteNonQuery();
    }

    public void Dispose()
    {
        SqlConnection.ClearAllPools();
        try { process.Kill(); process.WaitForExit(5000); } catch (InvalidOperationException) { }
        process.Dispose();
        try { Directory.Delete(dataFolder, true); } catch (IOException) { }
    }
}
