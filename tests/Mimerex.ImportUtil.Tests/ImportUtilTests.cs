using System.Diagnostics;
using Microsoft.Data.SqlClient;
using Mimerex.Tests.Shared;
using Xunit;

namespace Mimerex.ImportUtil.Tests;

/// <summary>Runs ImportUtil (009) as a child process, the way it is started from a command line.</summary>
public class ImportUtilTests
{
    static (int ExitCode, string Output) Run(params string[] args) => RunIn(null, args);

    /// <summary>
    /// Paths go in relative to <paramref name="workingDirectory"/>: ImportUtil reads a token that
    /// starts with '/' or '-' as a switch.
    /// </summary>
    static (int ExitCode, string Output) RunIn(string? workingDirectory, params string[] args) => RunTool("009_ImportUtil", "ImportUtil.dll", workingDirectory, args);

    static (int ExitCode, string Output) RunTool(string part, string dllName, string? workingDirectory, params string[] args)
    {
        var baseDir = new DirectoryInfo(AppContext.BaseDirectory);
        var configuration = baseDir.Parent!.Name;
        var root = baseDir;
        while (root != null && !Directory.Exists(Path.Combine(root.FullName, part))) root = root.Parent;
        var dll = Path.Combine(root!.FullName, part, "bin", configuration, "net10.0", dllName);
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        if (workingDirectory != null) start.WorkingDirectory = workingDirectory;
        start.ArgumentList.Add(dll);
        foreach (var arg in args) start.ArgumentList.Add(arg);
        using var process = Process.Start(start)!;
        var stderr = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        Assert.True(process.WaitForExit(60_000), dllName + " did not end");
        return (process.ExitCode, output + stderr.Result);
    }

    [Fact]
    public void NoArguments_PrintsUsageAndFails()
    {
        var (exitCode, output) = Run();

        Assert.Equal(1, exitCode);
        Assert.Contains("Missing parameter", output);
        Assert.Contains("Syntax: ImportUtil.exe <parameters>", output);
    }

    [Fact]
    public void UnknownArgument_PrintsErrorAndUsage()
    {
        var (exitCode, output) = Run("-input", "a.csv", "-bogus");

        Assert.Equal(1, exitCode);
        Assert.Contains("unknown parameter 'bogus'", output);
        Assert.Contains("Syntax: ImportUtil.exe <parameters>", output);
    }

    /// <summary>A folder holding the CSV file in.csv.</summary>
    static string CsvFolder(string content)
    {
        var folder = Directory.CreateTempSubdirectory("importutil-").FullName;
        File.WriteAllText(Path.Combine(folder, "in.csv"), content);
        return folder;
    }

    [Fact]
    public void ParentNodeIdThatDoesNotExist_FailsBeforeTheImport()
    {
        var connectionString = TestSqlServer.NewDatabase("importutil");
        var folder = CsvFolder("class;Name\nComputer;PC-1\n");

        var (exitCode, output) = RunIn(folder, "-input", "in.csv", "-conn", connectionString, "-separator", ";", "-parentnodeid", "987654");

        // Main returns -1, which Linux reports as 255
        Assert.Equal(OperatingSystem.IsWindows() ? -1 : 255, exitCode);
        Assert.Contains("Object ID 987654 of parameter -parentnodeid does not exist in database", output);
    }

    [Fact]
    public void CheckJob_CsvWithoutClassColumn_IsRecordedAsFailedImport()
    {
        var connectionString = TestSqlServer.NewDatabase("importutil");
        var folder = CsvFolder("Name\nPC-1\n");

        var (exitCode, output) = RunIn(folder, "-input", "in.csv", "-conn", connectionString, "-separator", ";");

        // A failed import still ends with 0; the job reports it and marks its Import record.
        Assert.Equal(0, exitCode);
        Assert.Contains("Error: No 'class' column entered.", output);
        using var connection = new SqlConnection(connectionString);
        connection.Open();
        using var command = new SqlCommand("select count(*) from Import where Error = 1", connection);
        Assert.Equal(1, (int)command.ExecuteScalar());
    }

    [Fact]
    public void ImportJob_ImportsComputersThatExportUtilThenExports()
    {
        var connectionString = TestSqlServer.NewDatabase("importutil");
        using (var connection = new SqlConnection(connectionString))
        {
            connection.Open();
            // The Computer class (5) template holds the kind Name (by its kind code) besides the Serial number a
            // new database links it to (Database/099_data.sql).
            using var template = new SqlCommand("INSERT INTO ClassKind (ClassId, KindId) SELECT 5, intKindId FROM tblKind WHERE intKindCode = 0", connection);
            template.ExecuteNonQuery();
        }
        var folder = CsvFolder("class;Name;Serial number\nComputer;PC-1;SN-1\nComputer;PC-2;SN-2\n");

        var (exitCode, output) = RunIn(folder, "-input", "in.csv", "-conn", connectionString, "-separator", ";", "-import");

        Assert.True(exitCode == 0, output);
        Assert.True(output.Contains("Import check succeeded.") && output.Contains("2 created"), output);
        // The node name stays the class name: a fresh database's class has no name template. The Name property holds the name.
        var (exportCode, exportOutput) = RunTool("021_Mimerex", "Mimerex.ExportUtil.dll", folder, "/csv", "out.csv", "/con", connectionString, "/cols", "@class,[name],[serial number]");
        Assert.True(exportCode == 0, output + exportOutput);
        var csv = File.ReadAllLines(Path.Combine(folder, "out.csv"));
        Assert.Equal(new[] { "@class;Name;Serial number", "Computer;PC-1;SN-1", "Computer;PC-2;SN-2" }, new[] { csv[0] }.Concat(csv.Skip(1).OrderBy(l => l)));
    }
}
