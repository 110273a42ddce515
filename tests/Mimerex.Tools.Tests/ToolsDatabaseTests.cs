/*
 * Exercises the directory import tool and the app sign-in, each test on a freshly created SQL
 * Server database. One test launches the tool as a separate dotnet process and checks that it gets
 * past the database to the directory read. One seeds a trusted domain row and calls the tool's
 * private lookup by reflection. One checks that AuthorizeApp finds a person inserted inside a
 * transaction that is never committed.
 */
using System.Diagnostics;
using Microsoft.Data.SqlClient;
using Mimerex.Tests.Shared;
using Xunit;

namespace Mimerex.Tools.Tests;

/// <summary>
/// ImportAD (006) and the app sign-in of PortalLibs (014) against a fresh database made from Database/ (ExportUtil and the version checks: Mimerex.Database.Tests).
/// </summary>
public class ToolsDatabaseTests
{

    /// <summary>
    /// Both pipes are read asynchronously before the wait, so neither can fill and stall the child.
    /// The child gets 60 seconds, and the result is all of stdout followed by all of stderr, not
    /// interleaved.
    /// </summary>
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
    public void ImportAD_ChecksTheDatabaseThenReadsTheDirectory()
    {
        var connectionString = TestSqlServer.NewDatabase("importad");

        var (exitCode, output) = Run(AppContext.BaseDirectory, "Mimerex.ImportAD", "/path", "LDAP://127.0.0.1/DC=corp,DC=local", "/con", connectionString, "/admin", "/amusers");

        // Exit code 1 is expected on every platform; the cause's message is checked only off
        // Windows.
        Assert.Equal(1, exitCode);
        Assert.Contains("Reading LDAP://127.0.0.1/DC=corp,DC=local", output);
        if (!OperatingSystem.IsWindows())
            Assert.Contains("System.DirectoryServices is not supported on this platform", output);
    }

    [Fact]
    public void ImportAD_TrustedDomainWithALongName_TakesItsHostAndSkipFromTheDatabase()
    {
        var connectionString = TestSqlServer.NewDatabase("importadtrust");
        const string domainName = "emea.subsidiary-holdings.example.com";
        TestSqlServer.Scalar(connectionString, "INSERT dbo.AdTrustedDomain (DomainName, Hostname, [Order], Skip) VALUES (@name, N'dc1.emea.example.com', 0, 1)", ("@name", domainName));
        // The tool's connection string is static, so it is set before the lookup, which must fill
        // the domain's Hostname and Skip from the row inserted above.
        Mimerex.ImportAD.Db.ConString = connectionString;
        var domain = new Mimerex.ImportAD.KnownDomain(domainName);

        typeof(Mimerex.ImportAD.Db).GetMethod("GetTrustedDomainInfo", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)!.Invoke(null, new object[] { domain });

        Assert.Equal("dc1.emea.example.com", domain.Hostname);
        Assert.True(domain.Skip);
    }

    [Fact]
    public void AppAccount_SignsInWithinTheCallersTransaction()
    {
        using var connection = new SqlConnection(TestSqlServer.NewDatabase("webperson"));
        connection.Open();
        // The person row stays uncommitted. AuthorizeApp gets this same connection and
        // transaction, so it can find the row only by running inside that transaction.
        using var transaction = connection.BeginTransaction();
        using var insert = new SqlCommand(@"INSERT dbo.tPerson (sPerson, sPersonLogin, sPersonPswd, bPersonSystem, bHidden, bPersonGuest, bPersonAccountDisabled, bPersonShared, App, IsSample, iPersonLocaleId, PersonBehaviorId, dPersonCreated)
            VALUES (N'api-client', N'api-client', @password, 0, 0, 0, 0, 0, 1, 0, 1033, 1, GETUTCDATE()); SELECT SCOPE_IDENTITY()", connection, transaction);
        insert.Parameters.AddWithValue("@password", Mimerex.PortalLibs.WebPerson.CalculateSha1("pässword 1"));
        int personId = Convert.ToInt32(insert.ExecuteScalar());

        Assert.Equal(personId, Mimerex.PortalLibs.WebPerson.AuthorizeApp(connection, transaction, "api-client", "pässword 1"));
    }
}
