using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Resources;
using Mimerex.API.Setting;
using Mimerex.Context.DB;
using Hangfire;
using Microsoft.Extensions.DependencyInjection;
using System.Linq.Expressions;

namespace Mimerex.API.Common.Service;

/// <summary>
/// Enqueues Hangfire jobs so that they never run against data still inside an open transaction.
/// </summary>
[ServiceImplementation(typeof(IBackgroundJobService))]
internal class BackgroundJobService(IDbContext dbContext) : ServiceBase, IBackgroundJobService
{
    #region Properties

    private IDbContext _dbContext = dbContext;

    public IBackgroundJobClient BackgroundJobClient => ProviderSetting.BackgroundJobClientProvider.GetProvider()();

    #endregion Properties

    #region Public Methods

    /// <summary>
    /// Async creates a fire-and-forget job that invokes specified method. For transactions the job yet is run when the transaction has been actually commited ("RunAfterCommit"). 
    /// </summary>
    public void EnqueueAfterCommit<T>(Expression<Func<T, Task>> methodCall)
    {
        using var scope = _dbContext.GetScope();
        // Outside a transaction the job is enqueued at once.
        if (scope.Transaction == null)
        {
            BackgroundJobClient.Enqueue(methodCall);
        }
        else
        {
            // job is scheduled after commit
            _dbContext.TransactionCommited += (_, _) =>
            {
                BackgroundJobClient.Enqueue(methodCall);
            };
        }
    }

    #endregion Public Methods
}
