/*
 * Shares one database connection and at most one transaction among nested connection scopes. The
 * first scope taken from GetScope pulls a connection, and any transaction already open, from the
 * connection provider; later scopes reuse them and are kept on a stack. Scopes begin, commit or
 * roll back through the context's protected methods: the scope that begins the transaction owns
 * it, and scopes that join later can only set or roll back to savepoints. Commit and full rollback
 * raise events and then drop all subscriptions. When the last scope, or the context itself, is
 * disposed, an owned transaction still open is rolled back and the connection is handed back to
 * the provider.
 */
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using Microsoft.Data.SqlClient;
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Mimerex.API.Context;

internal class ApiDbContext : Disposable, IDbContext
{
    /// <summary>
    /// Supplies the connection and any transaction already open, takes the connection back, and is
    /// told when an owned transaction starts or ends.
    /// </summary>
    protected readonly IDbConnectionProvider ConnectionProvider;
    /// <summary>
    /// Set by the first GetScope and reset to null when the last scope is disposed.
    /// </summary>
    protected IDbConnection Connection;
    /// <summary>
    /// Either a transaction begun here or one supplied by the provider; every scope sees this same
    /// instance.
    /// </summary>
    protected IDbTransaction Transaction;
    /// <summary>
    /// Null, with a trace entry, when the transaction is not a SqlClient one, so the savepoint
    /// calls made through ?. are then skipped.
    /// </summary>
    protected SqlTransaction LegacyTransaction
    {
        get
        {
            if (Transaction is SqlTransaction tr)
                return tr;

            Log.Trace("Transaction is not SqlTransaction");
            return null;
        }
    }
    /// <summary>
    /// False while the transaction came from the provider; Begin, Commit and full Rollback here
    /// then leave it alone. Set back to true when the last scope goes.
    /// </summary>
    protected bool OwnedTransaction = true;

    protected readonly ILogger Log;

    /// <summary>
    /// The top is the most recently opened scope. A scope's order is the stack depth right after it
    /// was pushed, so the first scope has order 1.
    /// </summary>
    protected Stack<ConnectionScope> ActiveScopes = new Stack<ConnectionScope>();
    /// <summary>
    /// All three events lose their subscribers once the whole transaction commits or fully rolls
    /// back, so listeners must subscribe again for each new transaction.
    /// </summary>
    public event EventHandler TransactionCommited;
    public event EventHandler<TransactionEventArgs> InnerTransactionCommited;
    public event EventHandler<TransactionEventArgs> TransactionRolledBack;

    public ApiDbContext(IDbConnectionProvider connectionProvider)
    {
        Log = LogUtils.GetLoggerForClass(GetType());
        ConnectionProvider = connectionProvider ??
            throw new ArgumentNullException(nameof(connectionProvider));
        Log.Trace("Created");
    }

    /// <summary>
    /// Throws once the context is disposed. Example: with two scopes already active, the new scope
    /// gets order 3 and reuses the connection fetched by scope 1.
    /// </summary>
    public IConnectionScope GetScope()
    {
        Log.Trace("GetScope");

        if (IsDisposed)
            throw new InvalidOperationException($"{nameof(ApiDbContext)} is disposed.");

        int scopeOrder = ActiveScopes.Count + 1;

        // Only the first scope fetches a connection; nested scopes share it.
        if (scopeOrder <= 1)
        {
            Log.Debug("Getting new connection from ConnectionProvider");
            Connection = ConnectionProvider.GetDbConnection();
            Transaction = ConnectionProvider.GetDbTransaction();

            // A transaction already open at the provider is joined but not owned, and the provider
            // is asked to call ExternalTransactionCommit after it commits it.
            if (Transaction != null)
            {
                OwnedTransaction = false;
                ConnectionProvider.RegisterAfterCommitAction(ExternalTransactionCommit);
            }
        }

        ConnectionScope scope = new ConnectionScope(scopeOrder, this);
        ActiveScopes.Push(scope);

        Log.Debug("New active scope. ScopeOrder={0}", scopeOrder);

        return scope;
    }

    /// <summary>
    /// Stack enumeration runs from the top, so this yields the savepoint of the innermost scope
    /// that has one, or null when no scope has one.
    /// </summary>
    protected string GetClosestSavePointName()
    {
        foreach (ConnectionScope scope in ActiveScopes)
        {
            if (!string.IsNullOrWhiteSpace(scope.SavePointName))
                return scope.SavePointName;
        }

        return null;
    }

    /// <summary>
    /// Called by a scope with its own order, or with 0 by the context's disposal. Scopes above the
    /// given order are disposed first; each such Dispose re-enters here with its own order and pops
    /// itself. Example: scopes 1, 2 and 3 open and scope 1 disposed: scope 3 then scope 2 are
    /// disposed and popped, then scope 1 is popped and the stack is empty.
    /// </summary>
    protected void ScopeDisposed(int scopeOrder)
    {
        Log.Debug("ScopeDisposed({0})", scopeOrder);

        if (scopeOrder >= 0)
        {
            for (int i = ActiveScopes.Count; i > scopeOrder; i--)
            {
                ActiveScopes.Peek().Dispose();
                Log.Warn("Previous scope was not properly disposed!");
            }

            if (scopeOrder > 0)
                // this one is already disposed
                ActiveScopes.Pop();
        }

        // With no scope left, a still-open owned transaction is rolled back; the finally returns
        // the connection and resets state even if that rollback throws, so the next GetScope
        // starts fresh.
        if (ActiveScopes.Count <= 0)
        {
            Log.Debug("Last scope disposed.");
            try
            {
                RollbackTransaction();
            }
            finally
            {
                if (Connection != null)
                    ConnectionProvider.ReleaseConnection(Connection);

                Transaction = null;
                OwnedTransaction = true;
                Connection = null;
            }
        }
    }

    protected void BeginTransaction()
    {
        BeginTransaction(null);
    }

    /// <summary>
    /// Does nothing for a provider transaction. A null level uses the connection's default
    /// isolation level. A provider that throws NotImplementedException from TransactionCreated is
    /// tolerated.
    /// </summary>
    protected void BeginTransaction(IsolationLevel? level)
    {
        Log.Trace("BeginTransaction({0})", level);

        if (!OwnedTransaction) return;

        if (level != null)
            Transaction = Connection.BeginTransaction(level.Value);
        else
            Transaction = Connection.BeginTransaction();

        try
        {
            ConnectionProvider.TransactionCreated(Transaction);
        }
        catch (NotImplementedException) { }
    }

    /// <summary>
    /// With a savepoint name, rolls back to that savepoint only on a SqlTransaction and raises the
    /// rolled-back event with the name, which keeps subscriptions. Without a name, only an owned
    /// transaction is rolled back, disposed and cleared, and the event then carries null and clears
    /// all subscriptions. A provider transaction is never rolled back here.
    /// </summary>
    protected void RollbackTransaction(string name = null)
    {
        Log.Trace("RollbackTransaction({0})", name);

        if (Transaction == null)
            return;

        if (!string.IsNullOrWhiteSpace(name))
        {
            // rollback savepoint
            LegacyTransaction?.Rollback(name);
            OnTransactionRolledBack(name);
            return;
        }

        if (OwnedTransaction)
        {
            // rollback active transaction
            Log.Debug("Rollback of active transaction.");
            Transaction.Rollback();
            Transaction.Dispose();
            Transaction = null;

            try
            {
                ConnectionProvider.TransactionEnded();
            }
            catch (NotImplementedException) { }


            OnTransactionRolledBack(name);
        }
    }

    /// <summary>
    /// Skipped when there is no transaction or it belongs to the provider, whose commit is reported
    /// through ExternalTransactionCommit instead. The field is nulled before the event, so handlers
    /// see no active transaction.
    /// </summary>
    protected void CommitTransaction()
    {
        Log.Trace($"{nameof(CommitTransaction)}()");

        if (Transaction == null || !OwnedTransaction)
            return;

        Log.Debug("Commit of active transaction");
        Transaction.Commit();
        Transaction.Dispose();
        Transaction = null;

        try
        {
            ConnectionProvider.TransactionEnded();
        }
        catch (NotImplementedException) { }

        // commit event raised after transaction is commited
        // and cannot by changed to inner type transaction
        OnTransactionCommited();
    }

    /// <summary>
    /// A joined scope has nothing to commit in the database; this only notifies. The handler list
    /// is detached before the call, so each subscriber runs once and must subscribe again to hear
    /// of later inner commits.
    /// </summary>
    protected void CommitInnerTransaction(string name = null)
    {
        Log.Trace("CommitInnerTransaction({0})", name);

        var handlers = this.InnerTransactionCommited;
        if (Log.IsDebugEnabled)
            Log.Debug("Executing {0} handlers on inner transaction (name={1}) commit.", handlers?.GetInvocationList().Length ?? 0, name);
        InnerTransactionCommited = null;
        handlers?.Invoke(this, new TransactionEventArgs(name));
    }

    /// <summary>
    /// Runs only for a provider transaction joined in GetScope. A provider commit while any scope
    /// here is still open is an error; otherwise the commit event is raised through ActionInvoker.
    /// </summary>
    private void ExternalTransactionCommit()
    {
        if (this.ActiveScopes.Count > 0)
        {
            this.Log.Error("Transaction externaly commited while active scope exists in API.");
            throw new InvalidOperationException("Transaction externaly commited while active scope exists in API.");
        }

        ActionInvoker<IDbContext>.InvokeAction(c =>
        {
            // commit event raised after transaction is commited
            // and cannot by changed to inner type transaction
            this.OnTransactionCommited();
        });
    }

    /// <summary>
    /// Handlers are captured and every event is cleared before the call, so a handler that
    /// subscribes during the call is kept for the next transaction rather than wiped.
    /// </summary>
    protected virtual void OnTransactionCommited()
    {
        Log.Trace($"{nameof(OnTransactionCommited)}()");
        var handlers = this.TransactionCommited;
        if (Log.IsDebugEnabled)
            Log.Debug("Executing {0} handlers on transaction commited.", handlers?.GetInvocationList().Length ?? 0);
        TransactionCommited = null;
        InnerTransactionCommited = null;
        TransactionRolledBack = null;
        handlers?.Invoke(this, new EventArgs());
    }

    protected virtual void OnTransactionRolledBack(string name)
    {
        Log.Trace("OnTransactionRolledBack({0})", name);
        var handlers = this.TransactionRolledBack;
        if (Log.IsDebugEnabled)
            Log.Debug("Executing {0} handlers on transaction (name={1}) rolled back.", handlers?.GetInvocationList().Length ?? 0, name);
        // Only a full rollback, with no savepoint name, ends the transaction, so only then are
        // subscriptions cleared; a savepoint rollback keeps them for the rest of the transaction.
        if (string.IsNullOrWhiteSpace(name))
        {
            TransactionRolledBack = null;
            TransactionCommited = null;
            InnerTransactionCommited = null;
        }
        handlers?.Invoke(this, new TransactionEventArgs(name));
    }

    /// <summary>
    /// Order 0 makes ScopeDisposed dispose every open scope without an extra pop, then roll back
    /// and release the connection.
    /// </summary>
    protected override void DisposeCore()
    {
        ScopeDisposed(0);
    }

    /// <summary>
    /// Handle returned by GetScope; its transaction calls go through the context, so all scopes act
    /// on the one shared transaction.
    /// </summary>
    protected class ConnectionScope : Disposable, IConnectionScope
    {
        protected readonly ApiDbContext DBContext;
        protected int ScopeOrder;
        protected readonly ILogger Log;

        /// <summary>
        /// Owner when this scope began the transaction, Inner when it joined one already open, None
        /// before either and after commit or rollback.
        /// </summary>
        protected enum TransactionType { None, Owner, Inner };
        protected TransactionType transactionType = TransactionType.None;
        /// <summary>
        /// Set only by an Inner begin with useSavePoint; cleared on commit or rollback.
        /// </summary>
        public string SavePointName { get; private set; }


        public ConnectionScope(int scopeOrder, ApiDbContext dbContext)
        {
            Log = LogUtils.GetLoggerForClass(GetType());
            Log.Trace("ConnectionScope Constructor ScopeOrder={0}", scopeOrder);

            this.DBContext = dbContext ??
                throw new ArgumentNullException(nameof(dbContext));

            this.ScopeOrder = scopeOrder;
            // The wrapper takes the context's connection now, so the context must already hold
            // one; GetScope fetches it before building the first scope.
            this.WrappedConnection = new ConnectionWrapper(dbContext.Connection, this);
        }

        public IDbConnection Connection
        {
            get
            {
                Log.Trace("Connection get");
                // Opens the shared connection lazily on first use.
                CheckConnectionState();
                return WrappedConnection;
            }
        }

        private void CheckConnectionState()
        {
            if (IsDisposed)
                throw new InvalidOperationException($"{nameof(ConnectionScope)} is disposed.");

            if (WrappedConnection.State != ConnectionState.Open)
            {
                Log.Debug($"Connection state is {WrappedConnection.State}. Opening connection.");
                WrappedConnection.Open();
            }
        }
        /// <summary>
        /// Returns the context's shared transaction whichever scope began it, including one
        /// supplied by the provider.
        /// </summary>
        public IDbTransaction Transaction
        {
            get
            {
                Log.Trace("Transaction get");
                if (DBContext.Transaction == null)
                {
                    Log.Trace("Transaction is null");
                    return null;
                }

                Log.Trace("Transaction is not null");
                return DBContext.Transaction;
            }
        }

        public string ClosestSavePointName => DBContext.GetClosestSavePointName();

        public SqlConnection LegacyConnection
        {
            get
            {
                Log.Trace("Connection get");
                CheckConnectionState();
                return WrappedConnection.LegacyConnection();
            }
        }
        public SqlTransaction LegacyTransaction
        {
            get
            {
                Log.Trace("LegacyTransaction get");
                if (DBContext.Transaction == null)
                {
                    Log.Trace("Transaction is null");
                    return null;
                }

                Log.Trace("Transaction is not null");
                return DBContext.LegacyTransaction;
            }
        }

        /// <summary>
        /// With no transaction yet, this scope opens the connection and becomes the owner.
        /// Otherwise it joins as Inner and throws if it has already begun or joined one. With
        /// useSavePoint a new GUID in 32-hex-digit form names the savepoint; it is set in the
        /// database only on a SqlTransaction, but the name is kept either way.
        /// </summary>
        public void BeginTransaction(IsolationLevel? level = null, bool useSavePoint = false)
        {
            Log.Trace("BeginTransaction({0}, {1})", level, useSavePoint);

            if (DBContext.Transaction == null)
            {
                CheckConnectionState();

                Log.Debug("Begin transaction as owner");
                DBContext.BeginTransaction(level);
                transactionType = TransactionType.Owner;
            }
            else
            {
                if (transactionType != TransactionType.None)
                    throw new InvalidOperationException("This scope has already opened the transaction.");

                Log.Trace("Begin inner transaction");
                transactionType = TransactionType.Inner;

                if (useSavePoint)
                {
                    // generate unique savepoint name
                    SavePointName = Guid.NewGuid().ToString("N");

                    // set savepoint
                    LegacyTransaction?.Save(SavePointName);
                }
            }
        }

        /// <summary>
        /// Owner rolls back the whole transaction; Inner rolls back only to its savepoint, and an
        /// Inner scope without a savepoint changes nothing in the database. The scope always
        /// returns to None, so a second call does nothing.
        /// </summary>
        public void RollbackTransaction()
        {
            Log.Trace("RollbackTransaction TransactionType={0}", transactionType.ToString());

            if (transactionType == TransactionType.Owner && DBContext.Transaction != null)
            {
                Log.Debug("Rollback transaction as owner");
                DBContext.RollbackTransaction();
            }
            else if (transactionType == TransactionType.Inner && !string.IsNullOrWhiteSpace(SavePointName))
            {
                Log.Debug($"Rollback inner transaction to its savepoint named {SavePointName}");
                DBContext.RollbackTransaction(SavePointName);
            }

            // clear savepoint
            SavePointName = null;
            transactionType = TransactionType.None;
        }

        /// <summary>
        /// Owner commits the real transaction; Inner only raises the inner-commit event with its
        /// savepoint name, which WebhookContext uses to move work queued under that savepoint. No
        /// savepoint is released in the database.
        /// </summary>
        public void CommitTransaction()
        {
            Log.Trace("CommitTransaction TransactionType={0}", transactionType.ToString());

            if (transactionType == TransactionType.None)
                throw new InvalidOperationException("This scope has has not opened any transaction or transaction is already commited.");

            if (transactionType == TransactionType.Owner && DBContext.Transaction != null)
            {
                Log.Debug("Commit transaction as owner");
                DBContext.CommitTransaction();
            }
            else if (transactionType == TransactionType.Inner)
            {
                // raise InnerTransactionCommited event here
                Log.Debug("Commit inner transaction");
                DBContext.CommitInnerTransaction(SavePointName);
            }

            // clear savepoint
            SavePointName = null;
            transactionType = TransactionType.None;
        }

        /// <summary>
        /// An open begin is undone before the context is told, so disposing without committing
        /// rolls back an owner's transaction or an inner scope's savepoint.
        /// </summary>
        protected override void DisposeCore()
        {
            Log.Trace($"{nameof(DisposeCore)}()");

            if (transactionType != TransactionType.None)
                RollbackTransaction();

            DBContext.ScopeDisposed(ScopeOrder);
        }

        private readonly ConnectionWrapper WrappedConnection;
        /// <summary>
        /// Connection handed to callers: it forwards to the shared connection, but routes
        /// transaction begins to the owning scope, and Close and this Dispose end the scope instead
        /// of closing the shared connection.
        /// </summary>
        private class ConnectionWrapper : DbConnection
        {
            private readonly IDbConnection Connection;
            private readonly ConnectionScope Scope;

            public ConnectionWrapper(IDbConnection connection, ConnectionScope scope)
            {
                Connection = connection ??
                    throw new ArgumentNullException(nameof(connection));
                Scope = scope ??
                    throw new ArgumentNullException(nameof(scope));
            }

            protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
            {
                return BeginTransaction(isolationLevel);
            }

            protected override DbCommand CreateDbCommand()
            {
                // Commands are created on the underlying connection, which must derive from
                // DbConnection.
                return ((DbConnection)Connection).CreateCommand();
            }

            public new DbTransaction BeginTransaction(IsolationLevel il)
            {
                // Returns the context's transaction, so a scope that joined gets the outer
                // transaction back, cast to DbTransaction.
                Scope.BeginTransaction(il);
                return (DbTransaction)Scope.Transaction;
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
                // Disposing the scope pops it and, when it was the last one, releases the
                // connection to the provider.
                Scope.Dispose();
            }

            public override string ConnectionString
            {
                get { return Connection.ConnectionString; }
                set { Connection.ConnectionString = value; }
            }

            public override int ConnectionTimeout
            {
                get { return Connection.ConnectionTimeout; }
            }

            public override string Database
            {
                get { return Connection.Database; }
            }

            public override void Open()
            {
                // A scope that has been disposed cannot reopen the shared connection.
                if (Scope.IsDisposed)
                    throw new InvalidOperationException("Cannot open connection, scope is already disposed.");

                Connection.Open();
            }

            public override string DataSource => ((DbConnection)Connection).DataSource;

            public override string ServerVersion => ((DbConnection)Connection).ServerVersion;

            public override ConnectionState State
            {
                get { return Connection.State; }

            }
            public void Dispose()
            {
                Scope.Dispose();
            }

            public SqlConnection LegacyConnection()
            {
                // Throws InvalidCastException when the provider's connection is not a
                // SqlConnection.
                return (SqlConnection)Connection;
            }
        }

    }
}
