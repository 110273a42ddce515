using Mimerex.Tests.Shared;

namespace Mimerex.RestApi.Tests;

/// <summary>
/// Starts the REST API as its user does (its own Program and appsettings.json, the project folder
/// as working folder) on a free loopback port, its database a fresh one with the product's schema on
/// the SQL Server stand-in (ConnectionStrings:Db from the environment), and stops it after the tests.
/// </summary>
public sealed class RestApiHost : IDisposable
{
    private readonly ProgramProcess program;

    public HttpClient Client { get; }

    /// <summary>The program's database.</summary>
    public string ConnectionString { get; } = TestSqlServer.NewDatabase("RestApi");

    public RestApiHost()
    {
        program = new("019_MimerexRestApi", "Mimerex.RestApi", ConnectionString);
        Client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{program.Port}") };
    }

    public void Dispose()
    {
        Client.Dispose();
        program.Dispose();
    }
}
