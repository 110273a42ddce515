using Microsoft.Data.SqlClient;
using Mimerex.Tests.Shared;

namespace Mimerex.Core.Tests;

/// <summary>A fresh database made from Database/ on the tests' SQL Server (tests/Shared/TestSqlServer.cs).</summary>
public sealed class SqlServerFixture
{
    public string ConnectionString { get; } = TestSqlServer.NewDatabase("core");

    public void Execute(string sql)
    {
        using var connection = new SqlConnection(ConnectionString);
        connection.Open();
        using var command = new SqlCommand(sql, connection);
        command.ExecuteNonQuery();
    }
}
