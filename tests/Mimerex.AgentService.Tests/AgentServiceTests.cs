using System.Diagnostics;
using System.IO.Compression;
using System.Text.Json;
using Microsoft.Extensions.Logging.Abstractions;
using Mimerex.AgentService.Models;
using Mimerex.AgentService.Models.RestApiModels;
using Mimerex.AgentService.Services;
using Mimerex.AgentService.Services.Implementations;
using Mimerex.AgentService.Tasks;
using Mimerex.AgentService.Utils;
using Xunit;

namespace Mimerex.AgentService.Tests;

/// <summary>
/// The agent's jobs: the manual scan and the command-line start run the built program as its user
/// would; the scan format, the /u batch and the restart delay are the rules they rest on.
/// </summary>
public class AgentServiceTests
{
    /// <summary>
    /// The agent is run from its built DLL in the test output folder, so these tests exercise the
    /// same program a user would start.
    /// </summary>
    private static readonly string AgentDll = Path.Combine(AppContext.BaseDirectory, "Mimerex.AgentService.dll");

    private static (int ExitCode, string Output) RunAgent(params string[] args)
    {
        var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        psi.ArgumentList.Add(AgentDll);
        foreach (var arg in args)
            psi.ArgumentList.Add(arg);

        using var process = Process.Start(psi)!;
        // Both streams are read asynchronously before waiting, so the child cannot stall on a full
        // pipe while the other one is drained; the returned text is stdout followed by stderr.
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEndAsync();
        // WaitForExit takes milliseconds, so the agent gets two minutes; a false result fails the
        // test with this message.
        Assert.True(process.WaitForExit(120_000), "agent did not end");
        return (process.ExitCode, output.Result + error.Result);
    }

    [Fact]
    public void ManualDeviceScan_WritesTheScanOrItsErrorsIntoTheOutputFolder()
    {
        // A fresh temporary folder for each run, deleted with its contents in finally even when an
        // assertion fails.
        var folder = Directory.CreateTempSubdirectory("agent-scan-").FullName;
        try
        {
            var log = Path.Combine(folder, "agent.log");
            // The assertions below rely on the scan output going into the folder after /f and the
            // log into the file after /l.
            var (exitCode, output) = RunAgent("/dd", "/f", folder, "/l", log);

            if (OperatingSystem.IsWindows())
            {
                Assert.Equal(0, exitCode);
                // On Windows exactly one hardware scan file must appear.
                Assert.Single(Directory.GetFiles(folder, "*_hw.scan"));
            }
            else
            {
                // The software scanner's shortcut reader needs an STA thread (COM), which .NET
                // offers on Windows only, so resolving the scan fails before any scanner runs.
                Assert.Equal(1, exitCode);
                // Elsewhere no scan file of any kind may be left, the log must hold the COM error,
                // and the console must echo the log path.
                Assert.Empty(Directory.GetFiles(folder, "*.scan"));
                Assert.Contains("COM Interop is not supported", File.ReadAllText(log));
                Assert.Contains("Logging to file: " + log, output);
            }
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void Start_WithUnknownParameter_PrintsErrorAndFails_HelpListsParameters()
    {
        // The unknown switch is reported by its name without the slash and ends with exit code 1,
        // while /h prints the help and exits with 0.
        var (exitCode, output) = RunAgent("/x");
        Assert.Equal(1, exitCode);
        Assert.Contains("Error: unknown parameter 'x'", output);

        (exitCode, output) = RunAgent("/h");
        Assert.Equal(0, exitCode);
        Assert.Contains("/dd - Instant scan of the device", output);
    }

    [Fact]
    public void UpdateBatch_AppliesEscapedQuotedAndRepeatedKeys_RejectsBadValues_AndMovesTheUrlIntoAppsettings()
    {
        // The batch writes the REST API URL into the appsettings.json beside the test binaries, so
        // that file's text is saved here and written back in finally.
        var appSettings = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
        var original = File.ReadAllText(appSettings);
        try
        {
            using var cmdLine = new CmdLine();
            // Traced through the batch: the backslash escapes the semicolon inside the quotes, so
            // 'a\;b' gives a;b; an interval of 0 is rejected and the current 30 stays; of the two
            // Proxy.PortNumber entries the later one, 3128, wins; and yes counts as true for
            // Enabled.
            cmdLine.Parse(["/u", @"AuthenticationCode='a\;b';RestApiContactIntervalMinutes=0;Proxy.PortNumber=8080;Proxy.PortNumber=3128;ProxySettings.Enabled=yes;RestApi.RestApiUrl=http://127.0.0.1:5099"]);
            var current = new AgentStateModel("id", "old", DateTime.MinValue, 30, new());

            var updated = CmdUpdate.PrepareAgentStateModel(cmdLine, current);

            Assert.NotNull(updated);
            Assert.Equal("a;b", updated.AuthenticationCode);
            Assert.Equal(30, updated.RestApiContactIntervalMinutes);
            Assert.Equal(3128, updated.ProxySettings.PortNumber);
            Assert.True(updated.ProxySettings.Enabled);
            // The current model keeps its old code, so PrepareAgentStateModel returns a changed
            // copy instead of editing its input.
            Assert.Equal("old", current.AuthenticationCode);
            // The URL does not go into the state model but into appsettings.json.
            Assert.Contains("http://127.0.0.1:5099", File.ReadAllText(appSettings));

            using var unchanged = new CmdLine();
            // A batch that repeats the current code and adds only an unknown key changes nothing,
            // and then null is returned.
            unchanged.Parse(["/u", "AuthenticationCode=old;Unknown=1"]);
            Assert.Null(CmdUpdate.PrepareAgentStateModel(unchanged, current));
        }
        finally
        {
            File.WriteAllText(appSettings, original);
        }
    }

    [Fact]
    public void UpdateBatch_KeepsTheBackslashOfADomainQualifiedProxyUser()
    {
        using var cmdLine = new CmdLine();
        // A backslash followed by a letter stays in the value, so a domain-qualified user name
        // survives the unescaping.
        cmdLine.Parse(["/u", @"Proxy.Username=CORP\eva"]);
        var current = new AgentStateModel("id", "code", DateTime.MinValue, 30, new());

        var updated = CmdUpdate.PrepareAgentStateModel(cmdLine, current);

        Assert.NotNull(updated);
        Assert.Equal(@"CORP\eva", updated.ProxySettings.Username);
    }

    [Fact]
    public async Task Scan_IsGzippedCamelCaseJsonWithScanAndComputerInfo()
    {
        // Only the hardware scanner is supplied and the other services are null, so this passes
        // only if a Hw scan reaches nothing but that scanner.
        var scanService = new ScanService(NullLogger<ScanService>.Instance, null!, new FakeHw(), null!);
        var agent = new AgentData { Hostname = "PC01", MacAddresses = ["00:11"], DnsDomain = "example.test" };

        var gzip = await scanService.ScanAsync(new ScanSettings { ScanType = ScanType.Hw, ScanId = 7 }, agent, CancellationToken.None);

        // The scan comes back as gzip bytes; decompressing them and parsing yields the JSON
        // document.
        using var json = JsonDocument.Parse(new GZipStream(new MemoryStream(gzip), CompressionMode.Decompress));
        var root = json.RootElement;
        Assert.Equal(1, root.GetProperty("formatVersion").GetInt32());
        Assert.Equal("Hw", root.GetProperty("scanInfo").GetProperty("type").GetString());
        Assert.Equal(7, root.GetProperty("computerInfo").GetProperty("scanId").GetInt32());
        Assert.Equal("example.test", root.GetProperty("computerInfo").GetProperty("domain").GetString());
        // The fake's PascalCase keys come back in camelCase (WmiClasses as wmiClasses,
        // SerialNumber as serialNumber), while __class keeps its name.
        Assert.Equal("Win32_BIOS", root.GetProperty("hardware").GetProperty("wmiClasses")[0].GetProperty("__class").GetString());
        Assert.Equal("X1", root.GetProperty("hardware").GetProperty("wmiClasses")[0].GetProperty("serialNumber").GetString());
    }

    [Fact]
    public void RestartDelay_DoublesFromTenSecondsUpToAnHour()
    {
        // The delay starts at 10 seconds and doubles with each call up to 2560 after nine calls;
        // the tenth doubling, 5120, is capped at 3600, and it stays there.
        var model = new TaskModel(null!, null!);
        var delays = new List<int>();
        for (int i = 0; i < 11; i++)
        {
            model.IncreaseRestartDelay();
            delays.Add(model.RestartDelaySecons);
        }

        Assert.Equal([10, 20, 40, 80, 160, 320, 640, 1280, 2560, 3600, 3600], delays);
    }

    /// <summary>
    /// Returns a single WMI class entry in the shape that ScanAsync places under hardware.
    /// </summary>
    private class FakeHw : IScanHwService
    {
        public Dictionary<string, object> Scan(string dnsDomain) => new()
        {
            ["WmiClasses"] = new List<object?> { new Dictionary<string, object?> { ["__class"] = "Win32_BIOS", ["SerialNumber"] = "X1" } },
        };
    }
}
