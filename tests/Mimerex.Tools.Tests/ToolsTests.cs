/*
 * Starts the export and directory import tools as separate dotnet processes and checks their exit
 * codes and console text for argument errors. With a connection string that cannot connect, it
 * also checks how far each job gets before the database stops it. The last test pins the login
 * hash of two strings to fixed values.
 */
using System.Diagnostics;
using Mimerex.PortalLibs;
using Xunit;

namespace Mimerex.Tools.Tests;

/// <summary>
/// ExportUtil (021) and ImportAD (006) as their user starts them, each in its own process (their
/// command line lives in static fields), and the login hash of PortalLibs (014). With no database
/// here, the tools' jobs are followed up to their first database call.
/// </summary>
public class ToolsTests
{
    /// <summary>
    /// Port 1 on the loopback with a two-second connect timeout makes every database call fail
    /// fast, so a test can tell from the error text whether a tool reached the database.
    /// </summary>
    private const string NoDatabase = "Server=127.0.0.1,1;Connect Timeout=2;TrustServerCertificate=True";

    /// <summary>
    /// Reads both pipes asynchronously before a 60-second wait so output cannot block the child. No
    /// working directory is set, so the child inherits the runner's.
    /// </summary>
    private static (int ExitCode, string Output) Run(string program, params string[] args)
    {
        var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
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
    public void ExportUtil_WithoutArguments_NamesTheMissingFileAndShowsSyntax()
    {
        var (exitCode, output) = Run("Mimerex.ExportUtil");
        Assert.Equal(1, exitCode);
        Assert.Contains("Error: Missing parameter 'csv'", output);
        Assert.Contains("Syntax:", output);
    }

    [Fact]
    public void ExportUtil_SwitchWithoutValue_IsRefused()
    {
        // /CSV is last and has nothing after it. The error names it in lower case, as /PATH below
        // is also accepted, so switch names match regardless of case.
        var (exitCode, output) = Run("Mimerex.ExportUtil", "/con", "x", "/cols", "@id", "/CSV");
        Assert.Equal(1, exitCode);
        Assert.Contains("Error: Parameter 'csv' needs value", output);
    }

    [Theory]
    [InlineData("@id,[serial number", "closing bracket (']') not found")]
    [InlineData("@id, [price]", "unexpected character ' '")]
    public void ExportUtil_BadColumnList_IsRefusedBeforeTheDatabase(string cols, string error)
    {
        // The column list must be parsed before any connection is made, so a parse error has to
        // appear without a database error.
        var (exitCode, output) = Run("Mimerex.ExportUtil", "/csv", "out.csv", "/con", NoDatabase, "/cols", cols);
        Assert.Equal(1, exitCode);
        Assert.Contains("Error: Parsing columns - " + error, output);
        Assert.DoesNotContain("Database error", output);
    }

    [Fact]
    public void ExportUtil_GoodColumnList_GoesOnToTheDatabaseVersionCheck()
    {
        // A list that parses leads on to the version check, which fails on the unreachable server.
        // That failure shows parsing passed.
        var (exitCode, output) = Run("Mimerex.ExportUtil", "/csv", "out.csv", "/con", NoDatabase, "/cols", "@id,@name,[serial number],[price]");
        Assert.Equal(1, exitCode);
        Assert.Contains("Database error", output);
        Assert.Contains("CheckDbVersion", output);
    }

    [Fact]
    public void ImportAD_WithoutArguments_NamesTheMissingPathAndShowsSyntax_UnknownSwitchIsRefused()
    {
        var (exitCode, output) = Run("Mimerex.ImportAD");
        Assert.Equal(1, exitCode);
        Assert.Contains("Error: Missing parameter 'path'", output);
        Assert.Contains("Syntax:", output);

        (exitCode, output) = Run("Mimerex.ImportAD", "/PATH", "LDAP://127.0.0.1/DC=corp,DC=local", "/con", "x", "/bogus");
        Assert.Equal(1, exitCode);
        Assert.Contains("Error: unknown parameter 'bogus'", output);
    }

    [Fact]
    public void ImportAD_BadMap_IsRefused()
    {
        // Only the second map entry, the one without a leading @, is named in the error.
        var (exitCode, output) = Run("Mimerex.ImportAD", "/path", "LDAP://127.0.0.1/DC=corp,DC=local", "/con", NoDatabase, "/map", "@company=department;company=x");
        Assert.Equal(1, exitCode);
        Assert.Contains("Error: bad map 'company=x'", output);
    }

    [Fact]
    public void ImportAD_OpensTheDatabaseBeforeTheDirectory()
    {
        // A SqlException with no directory read line shows the database is opened first and that
        // its failure ends the run.
        var (exitCode, output) = Run("Mimerex.ImportAD", "/path", "LDAP://127.0.0.1/DC=corp,DC=local", "/con", NoDatabase, "/admin");
        Assert.Equal(1, exitCode);
        Assert.Contains("SqlException", output);
        Assert.DoesNotContain("Reading LDAP://", output);
    }

    [Fact]
    public void LoginHash_IsUpperHexSha1OfTheWindows1250Bytes()
    {
        Assert.Equal("6E017B5464F820A6C1BB5E9F6D711A667A80D8EA", WebPerson.CalculateSha1("heslo"));
        Assert.Equal("7057F3AAFA4ADBB3A484B4FA4EC374B1B764DB2E", WebPerson.CalculateSha1("žluťoučký kůň"));
    }
}
