/*
 * Produces a ticket service from the DI container after syncing the injected database context into
 * the context provider. The sync step runs before resolution, so the resolved service uses that
 * context.
 */
using Mimerex.Context.Configuration;
using Mimerex.Context.DB;
using Mimerex.API.SD.Service.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Mimerex.API.SD.Service
{
    internal class TicketServiceFactory(IServiceProvider serviceProvider, IDbContext dbContext, IDbContextProvider dbContextProvider) : ITicketServiceFactory
    {
        public ITicketService Create()
        {
            dbContextProvider.SyncContext(dbContext);
            return serviceProvider.GetRequiredService<ITicketService>();
        }
    }
}
