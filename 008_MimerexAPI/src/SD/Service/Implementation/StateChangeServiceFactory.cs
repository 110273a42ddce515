/*
 * Builds state change services on demand: each Create call first hands the factory's own database
 * context to the context provider, then resolves the service from the container.
 */
using System;
using Mimerex.API.SD.Service.Interface;
using Mimerex.Context.Configuration;
using Mimerex.Context.DB;
using Microsoft.Extensions.DependencyInjection;

// ReSharper disable EnforceIfStatementBraces

namespace Mimerex.API.SD.Service.Implementation;

internal class StateChangeServiceFactory : IStateChangeServiceFactory
{
  private readonly IServiceProvider serviceProvider;
  private readonly IDbContext dbContext;
  private readonly IDbContextProvider dbContextProvider;

  public StateChangeServiceFactory(
    IServiceProvider serviceProvider,
    IDbContext dbContext,
    IDbContextProvider dbContextProvider)
  {
    this.serviceProvider = serviceProvider;
    this.dbContext = dbContext;
    this.dbContextProvider = dbContextProvider;
  }

  public IStateChangeService Create()
  {
    // Runs before resolution on every Create call, so the provider has this context before the
    // service is built.
    dbContextProvider.SyncContext(dbContext);
    // GetRequiredService throws, rather than returning null, when no IStateChangeService is
    // registered.
    return serviceProvider.GetRequiredService<IStateChangeService>();
  }
}
