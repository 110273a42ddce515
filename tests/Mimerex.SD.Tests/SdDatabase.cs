/*
 * Base for the database tests. Each instance gets its own new database from TestSqlServer, Scalar
 * runs raw SQL on it, and Wire points the library's static database context, current person and DI
 * provider at it. Tests seed rows with Scalar and call Wire before they touch any facade. Because
 * Wire replaces process-wide statics, the test classes here sit in the one LibraryLifecycle
 * collection so they do not overlap.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Mimerex.API.Context;
using Mimerex.API.Setting;
using Mimerex.Context;
using Mimerex.Context.Provider;
using Mimerex.Tests.Shared;

namespace Mimerex.SD.Tests;

/// <summary>
/// A fresh database for a test class, and the library wired on it as the programs wire it
/// (AddMimerexApi, the provider handed to LibraryLifecycle), acting as a given person.
/// </summary>
public abstract class SdDatabase(string prefix)
{
    /// <summary>
    /// The initializer runs for each instance, and so for each test, creating a new database with
    /// the given prefix.
    /// </summary>
    protected readonly string connectionString = TestSqlServer.NewDatabase(prefix);

    /// <summary>
    /// Convert.ToInt32 turns the decimal from SCOPE_IDENTITY() and the int from COUNT(*) into int.
    /// A query that returns no row yields 0, while a NULL value throws.
    /// </summary>
    protected int Scalar(string sql)
    {
        using var connection = new SqlConnection(connectionString);
        connection.Open();
        using var command = new SqlCommand(sql, connection);
        return Convert.ToInt32(command.ExecuteScalar());
    }

    protected void Wire(int personId)
    {
        // The context provider, the application context and the service provider are all static,
        // so a later Wire replaces whatever an earlier test set.
        MimerexContext.DbContextProvider = new AsyncDbContextProvider(() => connectionString);
        ProviderSetting.ApplicationContextProvider = new ServiceContext(personId, connectionString);
        var services = new ServiceCollection();
        services.AddMimerexApi();
        LibraryLifecycle.ServiceProvider = services.BuildServiceProvider();
        // Init runs only after the new provider has been assigned.
        LibraryLifecycle.Init();
    }

    /// <summary>
    /// Reports the person given to Wire as the current person on every call, and reports this test
    /// database as the connection.
    /// </summary>
    sealed class ServiceContext(int personId, string connectionString) : IApplicationContextProvider
    {
        public int GetCurrentPersonId() => personId;
        public string GetApplicationName() => "Mimerex.SD.Tests";
        public string GetUserIPAddress() => string.Empty;
        public string GetUserComputerName() => Environment.MachineName;
        /// <summary>
        /// The database name is taken from the connection string's initial catalog.
        /// </summary>
        public string GetDatabaseName() => new SqlConnectionStringBuilder(connectionString).InitialCatalog;
        public string GetOrganization() => string.Empty;
        public string GetConnectionString() => connectionString;
    }
}
