/*
 * Hands out the resolve, close and remove ticket services from the dependency injection container.
 * Each Create method first calls SyncContext on the context provider with the factory's own
 * IDbContext, and only then resolves the service, so the sync runs before every resolution.
 */
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.Context.Configuration;
using Mimerex.Context.DB;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Mimerex.API.SD.Service
{
    class ChangeStateDependencyFactory : IChangeStateDependencyFactory
    {
        private readonly IServiceProvider serviceProvider;
        private readonly IDbContext dbContext;
        private readonly IDbContextProvider dbContextProvider;

        public ChangeStateDependencyFactory(IServiceProvider serviceProvider, IDbContext dbContext, IDbContextProvider dbContextProvider)
        {
            this.serviceProvider = serviceProvider;
            this.dbContext = dbContext;
            this.dbContextProvider = dbContextProvider;
        }

        public IResolveTicketService CreateResolveTicketService()
        {
            dbContextProvider.SyncContext(dbContext);
            // GetRequiredService throws when the interface has no registration, so a missing
            // registration fails here instead of returning null.
            return serviceProvider.GetRequiredService<IResolveTicketService>();
        }

        public ICloseTicketService CreateCloseTicketService()
        {
            dbContextProvider.SyncContext(dbContext);
            return serviceProvider.GetRequiredService<ICloseTicketService>();
        }

        public IRemoveTicketService CreateRemoveTicketService()
        {
            dbContextProvider.SyncContext(dbContext);
            return serviceProvider.GetRequiredService<IRemoveTicketService>();
        }
    }
}
