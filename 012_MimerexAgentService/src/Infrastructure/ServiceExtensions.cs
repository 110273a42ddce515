/*
 * Sets up dependency injection. RegisterServices finds every concrete ServiceBase and TaskBase
 * subclass by reflection and adds the REST client and two sync services as singletons.
 * RegisterProviders adds the IHttpClientFactory infrastructure.
 */
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Mimerex.AgentService.Services;
using Mimerex.AgentService.Services.Implementations;
using Mimerex.AgentService.Tasks;

namespace Mimerex.AgentService.Infrastructure;

public static class ServiceExtensions
{
    public static void RegisterServices(this IServiceCollection collection)
    {
        collection.RegisterAllTypesBasedOn<ServiceBase>();
        collection.RegisterAllTypesBasedOn<TaskBase>();

        collection.AddSingleton<IRestApiClient, RestApiClient>();
        collection.AddSingleton(new ScanAutoUpdateSyncService());
        collection.AddSingleton(new AgentDataSyncService());
    }

    public static void RegisterProviders(this IServiceCollection collection)
    {
        collection.AddHttpClient();
    }

    public static void RegisterAllTypesBasedOn<T>(this IServiceCollection collection, ServiceLifetime lifetime = ServiceLifetime.Transient)
    {
        var myTypes = Array.Empty<Type>();

        Assembly outAssembly = Assembly.GetAssembly(typeof(T));
        myTypes = myTypes.Concat(outAssembly?.GetTypes().Where(t => t.IsClass && !t.IsAbstract && t.IsSubclassOf(typeof(T))) ?? Array.Empty<Type>()).ToArray();

        Assembly currentAssembly = Assembly.GetExecutingAssembly();
        // The executing assembly is scanned too when it differs from T's, so subclasses declared
        // in either one are found, and no type is added twice when both are the same.
        if (currentAssembly != outAssembly)
        {
            myTypes = myTypes.Concat(currentAssembly?.GetTypes().Where(t => t.IsClass && !t.IsAbstract && t.IsSubclassOf(typeof(T))) ?? Array.Empty<Type>()).ToArray();
        }

        foreach (var type in myTypes)
        {
            var interfacesList = type.GetInterfaces();
            foreach (var iType in interfacesList)
            {
                // A type is registered once for each interface it implements and never under its
                // own type. A class with no interfaces therefore cannot be resolved, and all
                // classes sharing an interface are added for it.
                collection.Add(new ServiceDescriptor(iType, type, lifetime));
            }
        }
    }
}
