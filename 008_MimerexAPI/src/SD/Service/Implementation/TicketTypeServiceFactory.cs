using System;
using Mimerex.Context.DB;
using Mimerex.Context.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Mimerex.API.SD.Service.Implementation
{
	/// <summary>
	/// Factory that resolves TicketTypeService after synchronizing the database context.
	/// </summary>
	class TicketTypeServiceFactory : ITicketTypeServiceFactory
	{
		private readonly IServiceProvider serviceProvider;
		private readonly IDbContext dbContext;
		private readonly IDbContextProvider dbContextProvider;

		public TicketTypeServiceFactory(IServiceProvider serviceProvider, IDbContext dbContext, IDbContextProvider dbContextProvider)
		{
			this.serviceProvider = serviceProvider;
			this.dbContext = dbContext;
			this.dbContextProvider = dbContextProvider;
		}

		/// <summary>
		/// Resolves an ITicketTypeService from the service provider.
		/// </summary>
		/// <returns>ITicketTypeService instance</returns>
		public ITicketTypeService CreateTicketTypeService()
		{
			// Synchronize the DbContext before creating a new service instance.
			dbContextProvider.SyncContext(this.dbContext);
			// Throws if no ITicketTypeService is registered.
			return this.serviceProvider.GetRequiredService<ITicketTypeService>();
		}
	}
}
