/*
 * Tracks a stack of nested scopes over one shared SQL Server connection and one shared transaction
 * per context. GetScope makes a fresh connection only for the outermost scope and pushes every
 * scope it creates. Disposing a scope pops it and everything nested above it, and emptying the
 * stack rolls back any open transaction and disposes the connection. The first scope to begin a
 * transaction owns it, later ones join as inner scopes, optionally behind a savepoint. Event
 * subscriptions are cleared on commit and on full rollback, so they last one transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;

namespace Mimerex.Context.DB
{
	internal class DbContext : IDbContext
	{
		/// <summary>
		/// Shared by every active scope; replaced only when the outermost scope is created and
		/// nulled when the last scope is disposed.
		/// </summary>
		protected IDbConnection Connection;

		protected IDbTransaction Transaction;

		public event EventHandler TransactionCommited;

		public event EventHandler<TransactionEventArgs> InnerTransactionCommited;

		public event EventHandler<TransactionEventArgs> TransactionRolledBack;

		/// <summary>
		/// Invoked on each read of ConnectionString, so each new outermost scope gets the string
		/// current at that moment.
		/// </summary>
		private readonly Func<string> ConnectionStringCreator;

		private string ConnectionString => ConnectionStringCreator.Invoke();

		/// <summary>
		/// Null when the transaction is not a SqlTransaction; savepoint rollback goes through this
		/// property.
		/// </summary>
		protected SqlTransaction LegacyTransaction => Transaction is SqlTransaction ? (SqlTransaction) Transaction : null;

		/// <summary>
		/// The top is the innermost scope; a scope's order is its 1-based depth, so the outermost
		/// scope has order 1.
		/// </summary>
		protected Stack<ConnectionScope> ActiveScopes = new Stack<ConnectionScope>();

		public DbContext(Func<string> connectionStringCreator)
		{
			ConnectionStringCreator = connectionStringCreator;
		}

		private DbConnection GetDbConnection()
		{
			return new SqlConnection(ConnectionString);
		}

		public IConnectionScope GetScope()
		{
			// An empty stack gives order 1: a new, not yet opened connection is made and any
			// earlier transaction reference is dropped; deeper scopes reuse both.
			var scopeOrder = ActiveScopes.Count + 1;
			if (scopeOrder <= 1)
			{
				Connection = GetDbConnection();
				Transaction = null;
			}
			var scope = new ConnectionScope(scopeOrder, this);
			ActiveScopes.Push(scope);
			return scope;
		}

		protected string GetClosestSavePointName()
		{
			// Stack enumeration runs top to bottom, so this returns the innermost savepoint, or
			// null when no active scope set one.
			foreach (var scope in ActiveScopes)
			{
				var savePointName = scope.SavePointName;
				if (!string.IsNullOrWhiteSpace(savePointName))
				{
					return savePointName;
				}
			}
			return null;
		}

		/// <summary>
		/// Disposes all scopes above the present one.
		/// </summary>
		protected void ScopeDisposed(int scopeOrder)
		{
			// Example with scopes 1, 2, 3 active and scope 2 disposed: the loop pops and disposes
			// scope 3, whose own call here finds Count below 3 and pops nothing; then scope 2 is
			// popped, leaving scope 1 and the connection in place.
			if (scopeOrder >= 0)
			{
				for (int i = ActiveScopes.Count; i > scopeOrder; i--)
				{
					ActiveScopes.Pop().Dispose();
				}
				if (scopeOrder > 0 && ActiveScopes.Count >= scopeOrder)
				{
					ActiveScopes.Pop();
				}
			}

			// Once no scope remains, an uncommitted transaction is rolled back before the
			// connection is disposed.
			if (ActiveScopes.Count <= 0)
			{
				RollbackTransaction();
				Connection?.Dispose();
				Transaction = null;
				Connection = null;
			}
		}

		protected void BeginTransaction(IsolationLevel? level = null)
		{
			if (level != null)
			{
				Transaction = Connection.BeginTransaction(level.Value);
				return;
			}

			Transaction = Connection.BeginTransaction();
		}

		/// <summary>
		/// Without a name the whole transaction is rolled back and cleared; with a name only work
		/// after that savepoint is undone and the transaction stays open.
		/// </summary>
		protected void RollbackTransaction(string name = null)
		{
			if (Transaction != null)
			{
				if (string.IsNullOrWhiteSpace(name))
				{
					Transaction.Rollback();
					Transaction.Dispose();
					Transaction = null;
				}
				else
				{
					LegacyTransaction.Rollback(name);
				}
				
				OnTransactionRolledBack(name);
			}
		}

		protected void CommitTransaction()
		{
			if (Transaction != null)
			{
				Transaction.Commit();
				Transaction.Dispose();
				Transaction = null;

				OnTransactionCommited();
			}
		}

		protected void CommitInnerTransaction(string name = null)
		{
			// Inner-commit handlers are detached before they run, so each subscription fires at
			// most once.
			var handler = InnerTransactionCommited;
			InnerTransactionCommited = null;
			handler?.Invoke(this, new TransactionEventArgs(name));
		}

		protected virtual void OnTransactionCommited()
		{
			// All three event lists are cleared before the commit handler runs, so a handler that
			// subscribes again attaches to the next transaction.
			EventHandler handler = TransactionCommited;
			TransactionCommited = null;

			InnerTransactionCommited = null;
			TransactionRolledBack = null;

			handler?.Invoke(this, EventArgs.Empty);
		}

		protected virtual void OnTransactionRolledBack(string name)
		{
			var handler = TransactionRolledBack;

			// A savepoint rollback keeps every subscription, because the outer transaction
			// continues.
			if (string.IsNullOrWhiteSpace(name))
			{
				TransactionRolledBack = null;
				TransactionCommited = null;
				InnerTransactionCommited = null;
			}

			handler?.Invoke(this, new TransactionEventArgs(name));
		}

		protected class ConnectionScope : IConnectionScope
		{
			protected readonly DbContext DBContext;
			protected int ScopeOrder;
			private bool objectDisposed;
			private readonly ConnectionWrapper WrappedConnection;
			/// <summary>
			/// Records whether this scope started the shared transaction (Owner), joined one
			/// already open (Inner), or neither.
			/// </summary>
			protected TransactionType transactionType = TransactionType.None;

			public string SavePointName { get; private set; }

			public ConnectionScope(int scopeOrder, DbContext dbContext)
			{
				DBContext = dbContext ?? throw new ArgumentNullException("dbContext");
				ScopeOrder = scopeOrder;
				WrappedConnection = new ConnectionWrapper(dbContext.Connection, this);
			}

			public IDbConnection Connection
			{
				get
				{
					CheckConnectionState();
					return WrappedConnection;
				}
			}

			/// <summary>
			/// Opens the shared connection lazily, so a scope that never reads Connection or
			/// LegacyConnection never opens it.
			/// </summary>
			private void CheckConnectionState()
			{
				if (objectDisposed)
				{
					throw new InvalidOperationException("ConnectionScope is disposed.");
				}

				if (WrappedConnection.State != ConnectionState.Open)
				{
					WrappedConnection.Open();
				}
			}

			public IDbTransaction Transaction => DBContext.Transaction ?? null;

			public string ClosestSavePointName => DBContext.GetClosestSavePointName();

			public SqlTransaction LegacyTransaction => DBContext.Transaction != null ? DBContext.LegacyTransaction : null;

			public SqlConnection LegacyConnection
			{
				get
				{
					CheckConnectionState();
					return WrappedConnection.LegacyConnection;
				}
			}

			/// <summary>
			/// With useSavePoint, an inner scope marks a savepoint named by a new GUID so it can
			/// later undo only its own work.
			/// </summary>
			public void BeginTransaction(IsolationLevel? level = null, bool useSavePoint = false)
			{
				if (DBContext.Transaction == null)
				{
					CheckConnectionState();
					DBContext.BeginTransaction(level);
					transactionType = TransactionType.Owner;
				}
				else
				{
					if (transactionType != TransactionType.None)
					{
						throw new InvalidOperationException("This scope has already opened the transaction.");
					}

					transactionType = TransactionType.Inner;

					if (useSavePoint)
					{
						SavePointName = Guid.NewGuid().ToString("N");
						(DBContext.Transaction as SqlTransaction)?.Save(SavePointName);
					}
				}
			}

			/// <summary>
			/// An owner undoes everything; an inner scope undoes back to its savepoint if it has
			/// one, and otherwise only its own state is reset.
			/// </summary>
			public void RollbackTransaction()
			{
				if (transactionType == TransactionType.Owner && DBContext.Transaction != null)
				{
					DBContext.RollbackTransaction();
				}
				else if (transactionType == TransactionType.Inner && !string.IsNullOrWhiteSpace(SavePointName))
				{
					DBContext.RollbackTransaction(SavePointName);
				}

				SavePointName = null;
				transactionType = TransactionType.None;
			}

			/// <summary>
			/// Only the owner's commit reaches the database; an inner commit just raises
			/// InnerTransactionCommited with its savepoint name.
			/// </summary>
			public void CommitTransaction()
			{
				if (transactionType == TransactionType.None)
				{
					throw new InvalidOperationException("This scope has has not opened any transaction or transaction is already commited.");
				}
				if (transactionType == TransactionType.Owner && DBContext.Transaction != null)
				{
					DBContext.CommitTransaction();
				}
				else if (transactionType == TransactionType.Inner)
				{
					DBContext.CommitInnerTransaction(SavePointName);
				}

				SavePointName = null;
				transactionType = TransactionType.None;
			}

			protected enum TransactionType
			{
				None,
				Owner,
				Inner,
			}

			protected virtual void Dispose(bool disposing)
			{
				if (!objectDisposed)
				{
					if (disposing)
					{
						// Follows RollbackTransaction's owner and inner rules before the scope and
						// those above it are removed.
						if (transactionType != TransactionType.None)
						{
							//changes in the transaction were not committed. 
							RollbackTransaction();
						}

						DBContext.ScopeDisposed(ScopeOrder);
					}

					objectDisposed = true;
				}
			}

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			/// <summary>
			/// Hands out the shared connection but routes transaction calls through the scope, and
			/// turns Close and Dispose into disposing the scope, so the underlying connection stays
			/// open for other scopes.
			/// </summary>
			private class ConnectionWrapper : DbConnection, IDbConnection, IDisposable
			{
				private readonly IDbConnection Connection;
				private readonly ConnectionScope Scope;

				public ConnectionWrapper(IDbConnection connection, ConnectionScope scope)
				{
					Connection = connection ?? throw new ArgumentNullException("connection");
					Scope = scope ?? throw new ArgumentNullException("scope");
				}

				public new DbTransaction BeginTransaction(IsolationLevel il)
				{
					Scope.BeginTransaction(il);
					return (DbTransaction) Scope.Transaction;
				}

				public new DbTransaction BeginTransaction()
				{
					Scope.BeginTransaction();
					return (DbTransaction)Scope.Transaction;
				}

				public override void ChangeDatabase(string databaseName)
				{
					Connection.ChangeDatabase(databaseName);
				}

				public override void Close()
				{
					Scope.Dispose();
				}

				public override string ConnectionString
				{
					get => Connection.ConnectionString;
					set => Connection.ConnectionString = value;
				}

				public override int ConnectionTimeout => Connection.ConnectionTimeout;

				public override string Database => Connection.Database;

				public override void Open()
				{
					if (Scope.objectDisposed)
					{
						throw new InvalidOperationException("Cannot open connection, scope is already disposed.");
					}
					Connection.Open();
				}

				public override ConnectionState State => Connection.State;
				public new void Dispose()
				{
					Scope.Dispose();
				}

				/// <summary>
				/// Makes the base DbConnection.BeginTransaction overloads go through the scope too.
				/// </summary>
				protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
				{
					return BeginTransaction(isolationLevel);
				}

				/// <summary>
				/// Commands come from the underlying connection; the wrapper does not attach the
				/// current transaction to them.
				/// </summary>
				protected override DbCommand CreateDbCommand()
				{
					return ((DbConnection) Connection).CreateCommand();
				}

				public override string DataSource => ((DbConnection) Connection).DataSource;

				public override string ServerVersion => ((DbConnection) Connection).ServerVersion;

				public SqlConnection LegacyConnection => (SqlConnection) Connection;
			}
		}
	}
}
