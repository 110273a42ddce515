using Mimerex.API.SD.Service.Interfaces;
using Mimerex.Context.Configuration;
using Mimerex.Context.DB;
using Microsoft.Extensions.DependencyInjection;

namespace Mimerex.API.SD.Service;

/// <summary>
/// Factory for creating NotificationService instances. Syncs the DB context
/// provider to the given context and resolves the service from the IServiceProvider.
/// </summary>
internal class NotificationServiceFactory(
    IServiceProvider serviceProvider,
    IDbContext dbContext,
    IDbContextProvider dbContextProvider) : INotificationServiceFactory
{
    /// <summary>
    /// The context is synced before the service is resolved, so the service and its repositories
    /// work on the given database context.
    /// </summary>
    public INotificationService Create()
    {
        dbContextProvider.SyncContext(dbContext);
        return serviceProvider.GetRequiredService<INotificationService>();
    }
}
