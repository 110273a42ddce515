using Xunit;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Mimerex.Tests.Shared;

namespace Mimerex.RestApi.Tests;

/// <summary>
/// Starts the REST API as its user does (its own Program and appsettings.json, the project folder
/// as working folder) on a free loopback port, its database a fresh one with the product's schema on
/// the SQL Server stand-in (ConnectionStrings:Db from the environment), and stops it after the tests.
/// </summary>
public sealed class RestApiHost : IDisposable
{
    private readonly Process process;

    public HttpClient Client { get; }

    public RestApiHost()
    {
        var port = FreePort();
        var buildDir = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        var framework = Path.GetFileName(buildDir);
        var configuration = Path.GetFileName(Path.GetDirectoryName(buildDir));
        var projectDir = Path.GetFullPath(Path.Combine(buildDir, "../../../../../019_MimerexRestApi"));
        var dll = Path.Combine(projectDir, "bin", configuration!, framework, "Mimerex.RestApi.dll");

        process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls http://127.0.0.1:{port}")
        {
            WorkingDirectory = projectDir,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            Environment = { ["ConnectionStrings__Db"] = TestSqlServer.NewDatabase("RestApi") },
        })!;
        process.OutputDataReceived += (_, _) => { };
        process.ErrorDataReceived += (_, _) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();

        Client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}") };
        WaitUntilListening(port);
    }

    private void WaitUntilListening(int port)
    {
        var deadline = DateTime.UtcNow.AddSeconds(60);
        while (DateTime.UtcNow < deadline)
        {
            if (process.HasExited)
            {
                throw new InvalidOperationException($"The REST API ended with code {process.ExitCode}.");
            }

            try
            {
                using var socket = new TcpClient();
                socket.Connect(IPAddress.Loopback, port);
                return;
            }
            catch (SocketException)
            {
                Thread.Sleep(200);
            }
        }

        throw new TimeoutException("The REST API did not start listening.");
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        Client.Dispose();
        if (!process.HasExited)
        {
            process.Kill(entireProcessTree: true);
            process.WaitForExit(10000);
        }

        process.Dispose();
    }
}
