using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Microsoft.Data.SqlClient;
using Mimerex.Tests.Shared;
using Xunit;

namespace Mimerex.Site.Tests;

/// <summary>
/// The web site started as its user starts it (its own Program, appsettings.json and the project
/// folder as working folder) on a free loopback port, against a fresh database made from Database/.
/// </summary>
public class SiteTests
{
    [Fact]
    public async Task Home_WithoutSignIn_RedirectsToTheLoginPage_WhichRenders()
    {
        using var site = new SiteProcess();
        using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false })
        {
            BaseAddress = new Uri($"http://127.0.0.1:{site.Port}"),
            Timeout = TimeSpan.FromSeconds(90),
        };

        var home = await client.GetAsync("/");

        Assert.Equal(HttpStatusCode.Redirect, home.StatusCode);
        var login = home.Headers.Location!;
        Assert.StartsWith("/Account/Login", login.IsAbsoluteUri ? login.PathAndQuery : login.OriginalString);

        var page = await client.GetAsync(login);
        var html = await page.Content.ReadAsStringAsync();

        Assert.Equal(HttpStatusCode.OK, page.StatusCode);
        Assert.Contains("<form", html);
        Assert.Contains("type=\"password\"", html);
    }

    [Fact]
    public async Task SignIn_WithTheRightPassword_LeadsHome_WhichTheModulesWithoutAKeyDeny()
    {
        var database = TestSqlServer.NewDatabase("SiteSignIn");
        using (var connection = new SqlConnection(database))
        {
            connection.Open();
            using var person = new SqlCommand(@"INSERT dbo.tPerson (sPerson, sPersonLogin, sPersonPswd, bPersonSystem, bHidden, bPersonGuest, bPersonAccountDisabled, bPersonShared, App, IsSample, iPersonLocaleId, PersonBehaviorId, dPersonCreated)
VALUES (N'Tess Tester', N'tester', @hash, 0, 0, 0, 0, 0, 0, 0, 1033, 1, GETUTCDATE())", connection);
            // The login's stored hash: SHA-1 of the password, upper-case hex.
            person.Parameters.AddWithValue("@hash", Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.ASCII.GetBytes("secret1"))));
            person.ExecuteNonQuery();
        }
        using var site = new SiteProcess(database);
        using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() })
        {
            BaseAddress = new Uri($"http://127.0.0.1:{site.Port}"),
            Timeout = TimeSpan.FromSeconds(90),
        };

        async Task<HttpResponseMessage> SignIn(string password)
        {
            var form = await client.GetStringAsync("/Account/Login");
            var token = Regex.Match(form, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            return await client.PostAsync("/Account/Login", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["__RequestVerificationToken"] = token, ["Mode"] = "loginOnly", ["Username"] = "tester", ["Password"] = password, ["InfiniteLogin"] = "false",
            }));
        }

        var refused = await SignIn("wrong");
        Assert.Equal(HttpStatusCode.OK, refused.StatusCode);
        Assert.Contains("validation-summary-errors", await refused.Content.ReadAsStringAsync());

        var signedIn = await SignIn("secret1");
        Assert.Equal(HttpStatusCode.Redirect, signedIn.StatusCode);
        Assert.Equal("/", signedIn.Headers.Location!.OriginalString);
        // The home screen wants the service-desk or asset module, and no key is ever accepted.
        Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync("/")).StatusCode);
    }

    private sealed class SiteProcess : IDisposable
    {
        private readonly Process process;
        private readonly System.Text.StringBuilder output = new();

        public int Port { get; } = FreePort();

        public SiteProcess(string? database = null)
        {
            var buildDir = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            var framework = Path.GetFileName(buildDir);
            var configuration = Path.GetFileName(Path.GetDirectoryName(buildDir));
            var projectDir = Path.GetFullPath(Path.Combine(buildDir, "../../../../../017_MimerexWebApp"));
            var dll = Path.Combine(projectDir, "bin", configuration!, framework, "Mimerex.WebApp.dll");

            process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls http://127.0.0.1:{Port}")
            {
                WorkingDirectory = projectDir,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                Environment = { ["ConnectionStrings__Db"] = database ?? TestSqlServer.NewDatabase("Site") },
            })!;
            process.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            var deadline = DateTime.UtcNow.AddSeconds(90);
            while (true)
            {
                if (process.HasExited)
                    throw new InvalidOperationException($"The site ended with code {process.ExitCode}:\n{output}");
                try
                {
                    using var socket = new TcpClient();
                    socket.Connect(IPAddress.Loopback, Port);
                    return;
                }
                catch (SocketException) when (DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(200);
                }
            }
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
            if (!process.HasExited)
            {
                process.Kill(entireProcessTree: true);
                process.WaitForExit(10000);
            }
            process.Dispose();
        }
    }
}
