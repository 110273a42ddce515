using Microsoft.Data.SqlClient;
using Mimerex.Tests.Shared;

namespace Mimerex.Service.Tests;

/// <summary>A fresh database made from Database/ (version 26.4) on the tests' SQL Server (tests/Shared/TestSqlServer.cs),
/// and, by name, further empty databases of the same server.</summary>
public sealed class SqlServerFixture
{
    private readonly Dictionary<string, string> others = new();

    public string ConnectionString { get; } = TestSqlServer.NewDatabase("service");

    /// <summary>The connection string of another (empty, fresh) database of the same server.</summary>
    public string ConnectionStringOf(string database)
    {
        lock (others)
        {
            if (!others.TryGetValue(database, out var connectionString))
                others[database] = connectionString = TestSqlServer.NewDatabase(database, schema: false);
            return connectionString;
        }
    }

    public void Execute(string sql, string? database = null)
    {
        using var connection = new SqlConnection(database == null ? ConnectionString : ConnectionStringOf(database));
        connection.Open();
        using var command = new SqlCommand(sql, connection);
        command.ExecuteNonQuery();
    }
}
