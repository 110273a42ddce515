using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Mimerex.Context;
using Mimerex.Context.DB;

namespace Mimerex.Service.Infrastructure
{
    public static partial class ServiceExtensions
    {
        /// <summary>
        /// The core library's services first, then the service's own: every ServiceBase and
        /// RepositoryBase subclass under each interface it implements, and every task as itself,
        /// since the planner resolves tasks by their type.
        /// </summary>
        public static void RegisterServices(this IServiceCollection collection)
        {
            // The planner's scopes reach the tenant database through the context of their flow
            // (008's registration of the same, added after, takes over once it is built).
            collection.AddScoped<IDbContext>(_ => MimerexContext.DbContextProvider.GetCurrentContext());
            AddMimerexApi(collection);

            collection.RegisterAllTypesBasedOn<ServiceBase>(ServiceLifetime.Scoped);
            collection.RegisterAllTypesBasedOn<RepositoryBase>(ServiceLifetime.Scoped);
            collection.RegisterAllTypesBasedOn<TaskBase>(ServiceLifetime.Scoped, asSelf: true);

            collection.AddSingleton<IMimerexTenantService, MimerexTenantService>();
            // One semaphore shared by the two object-sorting tasks.
            collection.AddSingleton<AutomaticObjectSortingSyncService>();
        }

        /// <summary>
        /// Registers 008's services (its AddMimerexApi).
        /// </summary>
        static partial void AddMimerexApi(IServiceCollection collection);

        /// <summary>
        /// Registers the custom-apps compiler provider (it rests on 008's cache).
        /// </summary>
        static partial void AddCompilerProvider(IServiceCollection collection);

        public static void RegisterProviders(this IServiceCollection collection)
        {
            // The providers built on ServiceBase (versions, mail readers, detection loaders) come
            // with the services.
            collection.AddSingleton<IDateTimeProvider, SystemDateTimeProvider>();
            AddCompilerProvider(collection);
            collection.AddHttpClient();
            // OcrService.HttpClientName
            collection.AddHttpClient("OcrHttpClient");
            // EndpointsDiscoveryService looks names up through the system resolver.
            collection.AddSingleton<DnsClient.IDnsQuery>(_ => new DnsClient.LookupClient());
        }

        /// <summary>
        /// Registers each concrete subclass of T in this assembly under every interface it
        /// implements, and as itself when asSelf is set.
        /// </summary>
        public static void RegisterAllTypesBasedOn<T>(this IServiceCollection collection,
            ServiceLifetime lifetime = ServiceLifetime.Transient, bool asSelf = false)
        {
            IEnumerable<Type> types = Assembly.GetAssembly(typeof(T))?.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && t.IsSubclassOf(typeof(T))) ?? Enumerable.Empty<Type>();

            foreach (Type type in types)
            {
                foreach (var interfaceType in type.GetInterfaces())
                {
                    collection.Add(new ServiceDescriptor(interfaceType, type, lifetime));
                }

                if (asSelf)
                {
                    collection.Add(new ServiceDescriptor(type, type, lifetime));
                }
            }
        }
    }
}
