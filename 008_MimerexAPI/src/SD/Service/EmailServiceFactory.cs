/*
 * Supplies IEmailService instances from the dependency container. Create first calls SyncContext
 * on the context provider with the factory's injected database context, and only then resolves the
 * service, so that call always precedes each resolution.
 */
using System;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.Context.Configuration;
using Mimerex.Context.DB;
using Microsoft.Extensions.DependencyInjection;

namespace Mimerex.API.SD.Service
{
    internal class EmailServiceFactory : IEmailServiceFactory
    {
        private readonly IServiceProvider serviceProvider;
        private readonly IDbContext dbContext;
        private readonly IDbContextProvider dbContextProvider;

        public EmailServiceFactory(IServiceProvider serviceProvider, IDbContext dbContext, Mimerex.Context.Configuration.IDbContextProvider dbContextProvider)
        {
            this.serviceProvider = serviceProvider;
            this.dbContext = dbContext;
            this.dbContextProvider = dbContextProvider;
        }

        public IEmailService Create()
        {
            this.dbContextProvider.SyncContext(this.dbContext);

            return this.serviceProvider.GetRequiredService<IEmailService>();
        }
    }
}
