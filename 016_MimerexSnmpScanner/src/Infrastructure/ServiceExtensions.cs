/*
 * Extension methods that fill a dependency injection container. RegisterServices reflects over the
 * assembly defining ServiceBase and, when different, the executing assembly, registering each
 * concrete subclass under every interface it implements, then adds two singletons.
 * RegisterProviders adds a date-time provider singleton, a transient HTTP handler and the
 * HttpClient factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mimerex.Snmp.Scanner.Providers;
using Mimerex.Snmp.Scanner.Providers.Implementation;
using Mimerex.Snmp.Scanner.Services;
using Mimerex.Snmp.Scanner.Services.Implementation;
using Mimerex.Snmp.Scanner.Utils;
using Microsoft.Extensions.DependencyInjection;

namespace Mimerex.Snmp.Scanner.Infrastructure
{
    public static class ServiceExtensions
    {
        public static void RegisterServices(this IServiceCollection collection)
        {
            // Uses the default transient lifetime, so each resolution builds a new instance.
            collection.RegisterAllTypesBasedOn<ServiceBase>();
            collection.AddSingleton<IPingFactory, PingFactory>();
            collection.AddSingleton<IRestApiClient, RestApiClient>();
        }

        public static void RegisterProviders(this IServiceCollection collection)
        {
            collection.AddSingleton<IDateTimeProvider, SystemDateTimeProvider>();
            collection.AddTransient<HttpRateLimitHandler>();
            collection.AddHttpClient();
        }

        public static void RegisterAllTypesBasedOn<T>(this IServiceCollection collection,
            ServiceLifetime lifetime = ServiceLifetime.Transient)
        {
            IEnumerable<Type> types = Enumerable.Empty<Type>();

            Assembly assembly = Assembly.GetAssembly(typeof(T));

            var assemblyTypes = assembly?.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && t.IsSubclassOf(typeof(T)));
            types = types.Concat(assemblyTypes ?? Enumerable.Empty<Type>());

            Assembly currentAssembly = Assembly.GetExecutingAssembly();

            // Skipped when T comes from this assembly, so its types are not scanned and registered
            // twice.
            if (currentAssembly != assembly)
            {
                var localAssemblyTypes = currentAssembly?.GetTypes()
                    .Where(t => t.IsClass && !t.IsAbstract && t.IsSubclassOf(typeof(T)));
                types = types.Concat(localAssemblyTypes ?? Enumerable.Empty<Type>());
            }

            foreach (Type type in types)
            {
                foreach (var interfaceType in type.GetInterfaces())
                {
                    // A type with no interfaces gets no registration; when two types share an
                    // interface, both are added and a single resolve returns the last one.
                    collection.Add(new ServiceDescriptor(interfaceType, type, lifetime));
                }
            }
        }
    }
}
