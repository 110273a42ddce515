/*
 * Gives the Context tests a newly made database without schema, plus helpers that each open their
 * own connection: one runs a statement, the other reads a table's Name column in Id order.
 */
using Microsoft.Data.SqlClient;
using Mimerex.Tests.Shared;

namespace Mimerex.Context.Tests
{
	/// <summary>A fresh, empty database of the test SQL Server (tests/Shared/TestSqlServer.cs).</summary>
	public sealed class SqlServerFixture : IDisposable
	{
		public string ConnectionString { get; } = TestSqlServer.NewDatabase("MimerexContextTests", schema: false);

		public void Execute(string sql)
		{
			using var connection = new SqlConnection(ConnectionString);
			connection.Open();
			using var command = new SqlCommand(sql, connection);
			command.ExecuteNonQuery();
		}

		public List<string> Names(string table)
		{
			using var connection = new SqlConnection(ConnectionString);
			connection.Open();
			using var command = new SqlCommand($"SELECT Name FROM {table} ORDER BY Id", connection);
			using var reader = command.ExecuteReader();
			var names = new List<string>();
			while (reader.Read()) names.Add(reader.GetString(0));
			return names;
		}

		public void Dispose()
		{
			// Empties every connection pool, so connections opened by the helpers are not kept
			// open after the fixture is disposed.
			SqlConnection.ClearAllPools();
		}
	}
}
