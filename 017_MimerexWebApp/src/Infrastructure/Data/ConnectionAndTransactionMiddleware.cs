/*
 * Wraps the current database context's connection scope and adds callbacks that are delayed until
 * data is settled. ConnectionScope.Get takes the context from the provider and opens a scope
 * around it; ScopeInfo exposes its connection and transaction and creates a DelayedNotification on
 * first use. Callbacks added under a transaction run when the context raises TransactionCommited
 * and are dropped on rollback; without a transaction they run when the ScopeInfo is disposed. Send
 * opens its own scope and does nothing while that scope reports a transaction.
 */
using Mimerex.Context;
using Mimerex.Context.DB;

namespace Mimerex.WebApp.Infrastructure.Data
{
    public class ConnectionScope
    {
        public static ScopeInfo Get()
        {
            var context = MimerexContext.DbContextProvider.GetCurrentContext();
            return new ScopeInfo(context, context.GetScope());
        }
    }

    public class ScopeInfo : IDisposable
    {
        private readonly IDbContext context;
        private readonly IConnectionScope scope;
        private DelayedNotification notification;

        internal ScopeInfo(IDbContext context, IConnectionScope scope)
        {
            this.context = context;
            this.scope = scope;
        }

        public System.Data.IDbTransaction Transaction => scope.Transaction;
        public System.Data.IDbConnection Connection => scope.Connection;
        public Microsoft.Data.SqlClient.SqlConnection LegacyConnection => scope.LegacyConnection;
        public Microsoft.Data.SqlClient.SqlTransaction LegacyTransaction => scope.LegacyTransaction;

        public DelayedNotification Notification
        {
            get
            {
                // Commit and rollback handlers are attached only if a transaction is open when the
                // notification is first created.
                if (notification == null)
                {
                    notification = new DelayedNotification();
                    if (scope.Transaction != null)
                    {
                        context.TransactionCommited += (source, eventArgs) => notification.Send();
                        context.TransactionRolledBack += (source, eventArgs) => notification.Clear();
                    }
                }
                return notification;
            }
        }

        public virtual void Dispose()
        {
            // Pending callbacks are sent only without a transaction, and before this scope is
            // disposed.
            if (scope.Transaction == null && notification != null)
            {
                notification.Send();
            }
            scope.Dispose();
        }

        public void BeginTransaction()
        {
            scope.BeginTransaction();
        }

        public void BeginTransaction(System.Data.IsolationLevel isolationLevel)
        {
            scope.BeginTransaction(isolationLevel);
        }

        public void CommitTransaction()
        {
            scope.CommitTransaction();
        }

        public void RollbackTransaction()
        {
            scope.RollbackTransaction();
        }

        /// <summary>Add notification to pending, which will be sent on transaction commit or on dispose (if no transaction is running).</summary>
        /// <param name="notification">Notification to be sent</param>
        public void AddNotification(DelayedNotification.Notification notification)
        {
            Notification.Add(notification);
        }
    }

    public class DelayedNotification
    {
        public delegate void Notification();

        List<Notification> _delayedNotifications;

        public DelayedNotification()
        {
            _delayedNotifications = new List<Notification>();
        }

        public void Add(Notification notification)
        {
            _delayedNotifications.Add(notification);
        }

        /// <summary>
        /// When the newly opened scope reports a transaction, Send returns and keeps the list;
        /// otherwise the list is cleared even if a callback throws, and callbacks after a failing
        /// one do not run.
        /// </summary>
        public void Send()
        {
            using (var scope = ConnectionScope.Get())
            {
                if (scope.Transaction != null) return; // not null = current scope is under a transaction

                try
                {
                    foreach (var deleg in _delayedNotifications)
                    {
                        deleg();
                    }
                }
                finally
                {
                    _delayedNotifications.Clear();
                }
            }
        }

        public void Clear()
        {
            // Used on rollback, so callbacks added under a rolled-back transaction never run.
            _delayedNotifications.Clear();
        }
    }
}
