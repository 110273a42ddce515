/*
 * Creates each property repository in its own DI scope and later disposes it together with that
 * scope. A weak table links each repository to its scope, so callers only pass the repository
 * back.
 */
using System;
using System.Runtime.CompilerServices;
using Mimerex.API.Common.Repository.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace Mimerex.API.Context.Factories
{
    //-------------------------------------------------------------------
    internal class TPropertyRepositoryFactory : ItPropertyRepositoryFactory
    {
        private readonly IServiceScopeFactory scopeFactory;
        /// <summary>
        /// Keys are held weakly, so an entry here does not by itself keep a repository alive.
        /// </summary>
        private readonly ConditionalWeakTable<IPropertyRepository, IServiceScope> scopes = new ConditionalWeakTable<IPropertyRepository, IServiceScope>();

        //----------------------
        public TPropertyRepositoryFactory(IServiceScopeFactory scopeFactory)
        {
            this.scopeFactory = scopeFactory;
        }

        //----------------------
        public IPropertyRepository CreatePropertyRepository()
        {
            var scope = scopeFactory.CreateScope();
            var repository = scope.ServiceProvider.GetRequiredService<IPropertyRepository>();
            scopes.AddOrUpdate(repository, scope);
            return repository;
        }

        //----------------------
        public void DisposePropertyRepository(IPropertyRepository propertyRepository)
        {
            if (propertyRepository is IDisposable disposableRepository)
            {
                disposableRepository.Dispose();
            }

            // The repository is disposed first, then its scope. A null or unregistered repository
            // skips scope disposal, and because the entry is removed, a second call for the same
            // repository finds nothing and the scope is disposed only once.
            if (propertyRepository != null && scopes.TryGetValue(propertyRepository, out var scope) && scopes.Remove(propertyRepository))
            {
                scope.Dispose();
            }
        }
    }
}
