/*
 * Builds state-change services on demand: each Create call passes the injected database context to
 * the provider's SyncContext, then resolves IStateChangeService from the container.
 */
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.Context.Configuration;
using Mimerex.Context.DB;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Mimerex.API.SD.Service
{
    internal class StateChangeServiceFactory : IStateChangeServiceFactory
    {
        private readonly IServiceProvider serviceProvider;
        private readonly IDbContext dbContext;
        private readonly IDbContextProvider dbContextProvider;

        public StateChangeServiceFactory(IServiceProvider serviceProvider, IDbContext dbContext, IDbContextProvider dbContextProvider)
        {
            this.serviceProvider = serviceProvider;
            this.dbContext = dbContext;
            this.dbContextProvider = dbContextProvider;
        }

        public IStateChangeService Create()
        {
            // Runs first so the service is constructed only after this context is synced.
            dbContextProvider.SyncContext(dbContext);

            // Throws if IStateChangeService is unregistered, never returning null.
            return serviceProvider.GetRequiredService<IStateChangeService>();
        }
    }
}
