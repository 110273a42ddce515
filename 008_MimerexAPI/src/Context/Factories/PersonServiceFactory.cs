/*
 * Hands out the person service after syncing the shared context's database provider with this
 * factory's IDbContext.
 */
using System;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Context;
using Mimerex.Context.DB;
using Microsoft.Extensions.DependencyInjection;

namespace Mimerex.API.Context.Factories
{
    internal class PersonServiceFactory : IPersonServiceFactory
    {
        private readonly IServiceProvider serviceProvider;
        private readonly IDbContext dbContext;

        public PersonServiceFactory(IServiceProvider serviceProvider, IDbContext dbContext)
        {
            this.serviceProvider = serviceProvider;
            this.dbContext = dbContext;
        }

        public IPersonService Create()
        {
            // The sync runs before resolution; when no provider is set, the null-conditional skips
            // it and the service is still returned.
            MimerexContext.DbContextProvider?.SyncContext(dbContext);

            return serviceProvider.GetRequiredService<IPersonService>();
        }
    }
}
