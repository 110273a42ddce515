/*
 * Enqueues Hangfire jobs at once when no database transaction is open. Otherwise it waits until
 * the current transaction commits, so a job runs only after its data is committed.
 */
using Mimerex.API.Setting;
using Mimerex.Context.DB;
using Hangfire;
using System.Linq.Expressions;

namespace Mimerex.API.Common.Service.Implementation;

internal class BackgroundJobService(IDbContext dbContext) : ServiceBase, IBackgroundJobService
{
    public IBackgroundJobClient BackgroundJobClient => ProviderSetting.BackgroundJobClientProvider.GetProvider()();

    public void EnqueueAfterCommit<T>(Expression<Func<T, Task>> methodCall)
    {
        using var connScope = dbContext.GetScope();
        // The scope is disposed when the method returns, but the commit handler keeps the context
        // and the expression alive until the commit happens.
        if (connScope.Transaction is null)
            BackgroundJobClient.Enqueue(methodCall);
        else
        {
            // The handler detaches itself on the first commit, so each call queues its job once.
            EventHandler? handler = null;
            handler = (object _, EventArgs _) =>
            {
                dbContext.TransactionCommited -= handler;
                BackgroundJobClient.Enqueue(methodCall);
            };
            dbContext.TransactionCommited += handler;
        }
    }
}
