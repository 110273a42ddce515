using System.Diagnostics;
using Xunit;

namespace Mimerex.ImportUtil.Tests;

/// <summary>Runs ImportUtil (009) as a child process, the way it is started from a command line.</summary>
public class ImportUtilTests
{
    static (int ExitCode, string Output) Run(params string[] args)
    {
        var baseDir = new DirectoryInfo(AppContext.BaseDirectory);
        var configuration = baseDir.Parent!.Name;
        var root = baseDir;
        while (root != null && !Directory.Exists(Path.Combine(root.FullName, "009_ImportUtil"))) root = root.Parent;
        var dll = Path.Combine(root!.FullName, "009_ImportUtil", "bin", configuration, "net10.0", "ImportUtil.dll");
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        start.ArgumentList.Add(dll);
        foreach (var arg in args) start.ArgumentList.Add(arg);
        using var process = Process.Start(start)!;
        var stderr = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        Assert.True(process.WaitForExit(60_000), "ImportUtil did not end");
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
}
