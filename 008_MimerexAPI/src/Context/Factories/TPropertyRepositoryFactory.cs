using System;
using Mimerex.API.Common.Repository.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace Mimerex.API.Context.Factories
{
    //-------------------------------------------------------------------
    internal class TPropertyRepositoryFactory : ItPropertyRepositoryFactory
    {
        private readonly IServiceScopeFactory scopeFactory;

        //----------------------
        public TPropertyRepositoryFactory(IServiceScopeFactory scopeFactory)
        {
            this.scopeFactory = scopeFactory;
        }

        //----------------------
        public IPropertyRepository CreatePropertyRepository()
        {
            // A new scope is created and not disposed here; the repository lives until
            // DisposePropertyRepository is called on it.
            var scope = scopeFactory.CreateScope();
            return scope.ServiceProvider.GetRequiredService<IPropertyRepository>();
        }

        //----------------------
        public void DisposePropertyRepository(IPropertyRepository propertyRepository)
        {
            // Only repositories that implement IDisposable are disposed; others are left as they
            // are.
            if (propertyRepository is IDisposable disposableRepository)
            {
                disposableRepository.Dispose();
            }
        }
    }
}
