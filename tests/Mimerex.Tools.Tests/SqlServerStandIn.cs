using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Microsoft.Data.SqlClient;

namespace Mimerex.Tools.Tests;

/// <summary>
/// Starts the SQL Server stand-in (stubs/SqlServer) on a free port of 127.0.0.1 with a fresh data
/// folder, and holds a small asset database: version 26.4, two classes, two properties, four nodes.
/// </summary>
public sealed class SqlServerStandIn : IDisposable
{
    readonly Process process;
    readonly string dataFolder;
    readonly int port;

    public SqlServerStandIn()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        dataFolder = Directory.CreateTempSubdirectory("tools-sql-").FullName;
        var baseDir = new DirectoryInfo(AppContext.BaseDirectory);
        var root = baseDir;
        while (root != null && !Directory.Exists(Path.Combine(root.FullName, "stubs", "SqlServer")))
            root = root.Parent;
        var dll = Path.Combine(root!.FullName, "stubs", "SqlServer", "bin", baseDir.Parent!.Name, "net10.0", "SqlServer.dll");
        var psi = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var arg in new[] { dll, "--port", port.ToString(), "--data", dataFolder })
            psi.ArgumentList.Add(arg);
        process = Process.Start(psi)!;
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

        Execute(ConnectionString("mimerex"), @"
CREATE TABLE tDb (iDbVersion int, Version nvarchar(20));
CREATE TABLE tblClass (intClassId int PRIMARY KEY, txtClass nvarchar(255));
CREATE TABLE tblNode (intNodeId int PRIMARY KEY, txtName nvarchar(255), txtPath nvarchar(1000), lintClassId int, IsActive bit, AdGuid nvarchar(50));
CREATE TABLE tblNodeParent (lintNodeId int, lintParentNodeId int);
CREATE TABLE tblKind (intKindId int PRIMARY KEY, txtName nvarchar(255), ColumnName nvarchar(255));
CREATE TABLE NodeCust (NodeId int PRIMARY KEY, SerialNumber nvarchar(255), Price int)");
        Execute(ConnectionString("mimerex"), "CREATE VIEW vNodeClass AS SELECT n.intNodeId, n.txtName, n.txtPath, c.txtClass, n.AdGuid, n.IsActive, n.lintClassId FROM tblNode n JOIN tblClass c ON c.intClassId = n.lintClassId");
        Execute(ConnectionString("mimerex"), "INSERT INTO tDb (iDbVersion, Version) VALUES (@p0, @p1)", 100, "264");
        Execute(ConnectionString("mimerex"), "INSERT INTO tblClass (intClassId, txtClass) VALUES (@p0, @p1), (@p2, @p3)", 47, "Notebook", 50, "Mobile phone");
        Execute(ConnectionString("mimerex"), "INSERT INTO tblKind (intKindId, txtName, ColumnName) VALUES (@p0, @p1, @p2), (@p3, @p4, @p5)", 10, "Serial number", "SerialNumber", 11, "Cena", "Price");
        Execute(ConnectionString("mimerex"), "INSERT INTO tblNode (intNodeId, txtName, txtPath, lintClassId, IsActive) VALUES (@p0, @p1, @p2, @p3, @p4), (@p5, @p6, @p7, @p8, @p9), (@p10, @p11, @p12, @p13, @p14), (@p15, @p16, @p17, @p18, @p19)",
            1, "NB-01", "Assets/NB-01", 47, true, 2, "Phone 1", "Assets/Phone 1", 50, true, 3, "Old", "Assets/Old", 47, false, 4, "NB-02", "Assets/NB-02", 47, true);
        Execute(ConnectionString("mimerex"), "INSERT INTO NodeCust (NodeId, SerialNumber, Price) VALUES (@p0, @p1, @p2), (@p3, @p4, @p5), (@p6, @p7, @p8), (@p9, @p10, @p11)",
            1, "SN1", 1200, 2, "SN2", 300, 3, "SN3", 1, 4, DBNull.Value, 900);
    }

    public string ConnectionString(string database) =>
        $"Server=127.0.0.1,{port};Database={database};User Id=sa;Password=stand-in;Encrypt=False;TrustServerCertificate=True";

    public static void Execute(string connectionString, string sql, params object[] values)
    {
        using var connection = new SqlConnection(connectionString);
        connection.Open();
        using var command = new SqlCommand(sql, connection);
        for (int i = 0; i < values.Length; i++)
            command.Parameters.AddWithValue("@p" + i, values[i]);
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
