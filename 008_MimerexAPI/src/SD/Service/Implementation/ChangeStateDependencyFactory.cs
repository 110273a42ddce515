/*
 * Hands out the resolve, close and remove ticket services from the dependency-injection container.
 * Each Create method first calls SyncContext with the factory's own IDbContext, then resolves the
 * service with GetRequiredService, which throws when the service is not registered.
 */
using System;
using Mimerex.API.SD.Service;
using Mimerex.Context.Configuration;
using Mimerex.Context.DB;
using Microsoft.Extensions.DependencyInjection;

namespace Mimerex.API.SD.Service.Implementation;

class ChangeStateDependencyFactory : IChangeStateDependencyFactory
{
    #region Fields 

    private readonly IServiceProvider serviceProvider;
    private readonly IDbContext dbContext;
    private readonly IDbContextProvider dbContextProvider;

    #endregion

    #region Constructor

    public ChangeStateDependencyFactory(IServiceProvider serviceProvider, IDbContext dbContext, IDbContextProvider dbContextProvider)
    {
        this.serviceProvider = serviceProvider;
        this.dbContext = dbContext;
        this.dbContextProvider = dbContextProvider;
    }
    #endregion     

    #region Public methods

    public IResolveTicketService CreateResolveTicketService()
    {
        // The sync runs on every call and always before the service is resolved.
        dbContextProvider.SyncContext(dbContext);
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
    #endregion
}
