using System.Diagnostics;
using Microsoft.Data.SqlClient;
using Xunit;

namespace Mimerex.Tools.Tests;

/// <summary>
/// ExportUtil (021), GarteMex (015) and ImportAD (006) against the SQL Server stand-in.
/// </summary>
public class ToolsDatabaseTests : IClassFixture<SqlServerStandIn>
{
    private readonly SqlServerStandIn sql;

    public ToolsDatabaseTests(SqlServerStandIn sql)
    {
        this.sql = sql;
    }

    private static (int ExitCode, string Output) Run(string workingDirectory, string program, params string[] args)
    {
        var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false, WorkingDirectory = workingDirectory };
        psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, program + ".dll"));
        foreach (var arg in args)
            psi.ArgumentList.Add(arg);

        using var process = Process.Start(psi)!;
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEndAsync();
        Assert.True(process.WaitForExit(60_000), program + " did not end");
        return (process.ExitCode, output.Result + error.Result);
    }

    [Fact]
    public void ExportUtil_WritesTheActiveMatchingObjectsWithTheirPropertiesToCsv()
    {
        var folder = Directory.CreateTempSubdirectory("export-").FullName;
        try
        {
            var (exitCode, output) = Run(folder, "Mimerex.ExportUtil", "/csv", "out.csv", "/con", sql.ConnectionString("mimerex"),
                "/cols", "@id,@name,@class,[serial number],[cena]", "/NotEmpty", "serial number", "/where", "[@class] LIKE N'Notebook'");

            Assert.True(exitCode == 0, output);
            Assert.Contains("Exported 1 lines", output);
            Assert.Equal(["@id;@name;@class;Serial number;Cena", "1;NB-01;Notebook;SN1;1200"], File.ReadAllLines(Path.Combine(folder, "out.csv")));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void GarteMex_AcceptsOnly264_StoredAsTextOrAsNumber()
    {
        var connectionString = sql.ConnectionString("versions");
        SqlServerStandIn.Execute(connectionString, "CREATE TABLE tDb (iDbVersion int, Version nvarchar(20))");
        using var connection = new SqlConnection(connectionString);
        connection.Open();

        SqlServerStandIn.Execute(connectionString, "INSERT INTO tDb (iDbVersion, Version) VALUES (@p0, @p1)", 263, DBNull.Value);
        Assert.False(GarteMex.CheckDbVersion(connection, out var error));
        Assert.Equal("Error: Database is version 263, program requires version 264", error);

        SqlServerStandIn.Execute(connectionString, "UPDATE tDb SET iDbVersion = @p0, Version = @p1", 100, "264");
        Assert.True(GarteMex.CheckDbVersion(connection, out error));
        Assert.Equal("", error);
    }

    [Fact]
    public void ImportAD_ChecksTheDatabaseThenReadsTheDirectory()
    {
        var connectionString = sql.ConnectionString("importad");
        SqlServerStandIn.Execute(connectionString, @"
CREATE TABLE tDb (iDbVersion int, Version nvarchar(20));
CREATE TABLE tPerson (iPersonId int PRIMARY KEY, bPersonSystem bit);
CREATE TABLE tblNode (intNodeId int PRIMARY KEY, lintClassId int);
CREATE TABLE tblKind (intKindId int PRIMARY KEY, intKindCode int, ColumnName nvarchar(255), RequiredForAllClasses bit);
CREATE TABLE ClassKind (ClassId int, KindId int);
CREATE TABLE RequiredClassKind (ClassId int, KindId int)");
        SqlServerStandIn.Execute(connectionString, "INSERT INTO tDb (iDbVersion, Version) VALUES (@p0, @p1)", 100, "264");

        var (exitCode, output) = Run(AppContext.BaseDirectory, "Mimerex.ImportAD", "/path", "LDAP://127.0.0.1/DC=corp,DC=local", "/con", connectionString, "/admin", "/amusers");

        Assert.Equal(1, exitCode);
        Assert.Contains("Reading LDAP://127.0.0.1/DC=corp,DC=local", output);
        if (!OperatingSystem.IsWindows())
            Assert.Contains("System.DirectoryServices is not supported on this platform", output);
    }
}
