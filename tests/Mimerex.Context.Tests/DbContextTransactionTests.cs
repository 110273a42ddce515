/*
 * Runs nested MimerexContext connection scopes against a real database from the fixture and checks
 * which inserted rows survive. The constructor points MimerexContext at the fixture's connection
 * string before each test. Each test creates its own table, so one test's rows never count in
 * another's.
 */
using Xunit;
using Microsoft.Data.SqlClient;
using Mimerex.Context.DB;
using Mimerex.Context.Provider;

namespace Mimerex.Context.Tests
{
	/// <summary>
	/// Nested connection scopes of MimerexContext share one connection and one transaction; an inner scope may
	/// set a savepoint and roll back to it without undoing the outer scope's work.
	/// </summary>
	public class DbContextTransactionTests : IClassFixture<SqlServerFixture>
	{
		readonly SqlServerFixture server;

		public DbContextTransactionTests(SqlServerFixture server)
		{
			this.server = server;
			MimerexContext.DbContextProvider = new AsyncDbContextProvider(() => server.ConnectionString);
		}

		/// <summary>
		/// The insert runs on the scope's connection within the scope's transaction; the name goes
		/// in as a parameter and the table name straight into the SQL text.
		/// </summary>
		static void Insert(IConnectionScope scope, string table, string name)
		{
			using var command = (SqlCommand)scope.Connection.CreateCommand();
			command.Transaction = scope.LegacyTransaction;
			command.CommandText = $"INSERT INTO {table} (Name) VALUES (@name)";
			command.Parameters.AddWithValue("@name", name);
			command.ExecuteNonQuery();
		}

		[Fact]
		public void InnerScopeRollsBackToItsSavepointAndOuterCommitKeepsTheRest()
		{
			server.Execute("CREATE TABLE dbo.SavepointItems (Id int IDENTITY(1,1) PRIMARY KEY, Name nvarchar(50) NOT NULL)");
			using (var outer = MimerexContext.GetConnectionScope())
			{
				outer.BeginTransaction();
				Insert(outer, "dbo.SavepointItems", "outer");
				using (var inner = MimerexContext.GetConnectionScope())
				{
					inner.BeginTransaction(useSavePoint: true);
					// The inner scope shares the outer one's transaction object, and both report
					// the same latest savepoint name.
					Assert.Same(outer.Transaction, inner.Transaction);
					Assert.Equal(inner.ClosestSavePointName, outer.ClosestSavePointName);
					Insert(inner, "dbo.SavepointItems", "inner");
					// This rolls back only to the savepoint, removing the inner row, so outer and
					// after remain once the outer scope commits.
					inner.RollbackTransaction();
				}
				Insert(outer, "dbo.SavepointItems", "after");
				outer.CommitTransaction();
			}
			Assert.Equal(new[] { "outer", "after" }, server.Names("dbo.SavepointItems"));
		}

		[Fact]
		public void OuterScopeDisposedWithoutCommitRollsBack()
		{
			server.Execute("CREATE TABLE dbo.DisposedItems (Id int IDENTITY(1,1) PRIMARY KEY, Name nvarchar(50) NOT NULL)");
			using (var outer = MimerexContext.GetConnectionScope())
			{
				outer.BeginTransaction();
				Insert(outer, "dbo.DisposedItems", "lost");
				using (var inner = MimerexContext.GetConnectionScope())
				{
					inner.BeginTransaction();
					Insert(inner, "dbo.DisposedItems", "lost too");
					// The inner commit does not end the shared transaction, so when the outer
					// scope is disposed without a commit, both rows are rolled back.
					inner.CommitTransaction();
				}
			}
			Assert.Empty(server.Names("dbo.DisposedItems"));
		}

		[Fact]
		public void MiddleScopeDisposedFirstClosesTheScopesAboveItAndLeavesTheOuterOne()
		{
			server.Execute("CREATE TABLE dbo.NestedItems (Id int IDENTITY(1,1) PRIMARY KEY, Name nvarchar(50) NOT NULL)");
			using (var outer = MimerexContext.GetConnectionScope())
			{
				outer.BeginTransaction();
				Insert(outer, "dbo.NestedItems", "outer");
				// A third scope is opened on top of middle and never disposed by name; disposing
				// middle closes it too, and the outer scope can still insert and commit.
				var middle = MimerexContext.GetConnectionScope();
				MimerexContext.GetConnectionScope();
				middle.Dispose();
				Insert(outer, "dbo.NestedItems", "after");
				outer.CommitTransaction();
			}
			Assert.Equal(new[] { "outer", "after" }, server.Names("dbo.NestedItems"));
		}
	}
}
