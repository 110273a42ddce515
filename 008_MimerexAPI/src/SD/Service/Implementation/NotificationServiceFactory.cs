/*
 * Creates notification services from the dependency injection container after calling
 * dbContextProvider.SyncContext with the database context held by the factory, so each Create
 * resolves the service only after that sync has run.
 */
using Mimerex.Context.DB;
using Mimerex.Context.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Mimerex.API.SD.Service.Implementation
{
    internal class NotificationServiceFactory : INotificationServiceFactory
    {
        private readonly IServiceProvider serviceProvider;
        private readonly IDbContext dbContext;
        private readonly IDbContextProvider dbContextProvider;

        public NotificationServiceFactory(IServiceProvider serviceProvider, IDbContext dbContext, IDbContextProvider dbContextProvider)
        {
            this.serviceProvider = serviceProvider;
            this.dbContext = dbContext;
            this.dbContextProvider = dbContextProvider;
        }

        public INotificationService Create()
        {
            dbContextProvider.SyncContext(dbContext);

            return serviceProvider.GetRequiredService<INotificationService>();
        }
    }
}
