/*
 * Builds ticket services on demand: each Create call hands the injected database context to the
 * context provider's SyncContext, then resolves a ticket service from the container.
 */
using Mimerex.Context.Configuration;
using Mimerex.Context.DB;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Mimerex.API.SD.Service.Implementation
{
    internal class TicketServiceFactory : ITicketServiceFactory
    {
        private readonly IServiceProvider serviceProvider;
        private readonly IDbContext dbContext;
        private readonly IDbContextProvider dbContextProvider;

        public TicketServiceFactory(IServiceProvider serviceProvider, IDbContext dbContext, IDbContextProvider dbContextProvider)
        {
            this.serviceProvider = serviceProvider;
            this.dbContext = dbContext;
            this.dbContextProvider = dbContextProvider;
        }

        public ITicketService Create()
        {
            // Syncing comes first, so the service is resolved only after the provider has received
            // this context.
            dbContextProvider.SyncContext(dbContext);

            return serviceProvider.GetRequiredService<ITicketService>();
        }
    }
}
