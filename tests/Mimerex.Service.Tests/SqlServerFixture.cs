using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Microsoft.Data.SqlClient;

namespace Mimerex.Service.Tests;

/// <summary>
/// Starts the SQL Server stand-in (stubs/SqlServer) on a free port of 127.0.0.1 with a fresh data
/// folder, holding a database of the version the service expects (tDb, as Mimerex.Global's
/// Db.CheckDbVersion reads it).
/// </summary>
public sealed class SqlServerFixture : IDisposable
{
    private readonly Process process;
    private readonly string dataFolder;

    public string ConnectionString { get; }

    public SqlServerFixture()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        dataFolder = Path.Combine(Path.GetTempPath(), "mimerex-service-test-" + Guid.NewGuid().ToString("N"));
        process = Process.Start(new ProcessStartInfo("dotnet", $"\"{Paths.SqlServerDll}\" --port {port} --data \"{dataFolder}\"")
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
        ConnectionString = $"Server=127.0.0.1,{port};Database=MimerexServiceTests;User Id=sa;Password=stand-in;Encrypt=False;TrustServerCertificate=True";

        Execute("CREATE TABLE dbo.tDb (iDbVersion int NOT NULL PRIMARY KEY, sDb nvarchar(50) NOT NULL, Version nvarchar(50) NULL, sDbActivation nvarchar(max) NULL)");
        Execute("INSERT INTO dbo.tDb (iDbVersion, sDb, Version) VALUES (264, N'alc.hd', N'264')");
    }

    /// <summary>The connection string of another database of the same server.</summary>
    public string ConnectionStringOf(string database) => new SqlConnectionStringBuilder(ConnectionString) { InitialCatalog = database }.ConnectionString;

    public void Execute(string sql, string? database = null)
    {
        using var connection = new SqlConnection(database == null ? ConnectionString : ConnectionStringOf(database));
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
