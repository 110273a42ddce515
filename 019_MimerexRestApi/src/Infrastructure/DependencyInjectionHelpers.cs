/*
 * Registers the API's dependencies: the shared Mimerex API services first, then every concrete
 * BaseService and BaseRepository subclass found in the calling assembly as transient, then an
 * IDbContext factory, and finally MimerexApi initialised from configuration.
 */
using Mimerex.API.Setting;
using Mimerex.Context.DB;
using Mimerex.Context;
using Mimerex.RestApi.Repositories.Common;
using Mimerex.RestApi.Services.Common;
using System.Reflection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Mimerex.RestApi.Infrastructure;

public static class DependencyInjectionHelpers
{
    public static void SetUpDI(this WebApplicationBuilder builder, IConfiguration configuration)
    {
        var services = builder.Services;
        
        services.AddMimerexApi();

        // GetCallingAssembly returns the assembly of the code that calls SetUpDI, so which types
        // are scanned depends on where that call sits.
        var assembly = Assembly.GetCallingAssembly();

        RegisterByBaseType<BaseService>(services, ServiceLifetime.Transient, assembly);
        RegisterByBaseType<BaseRepository>(services, ServiceLifetime.Transient, assembly);
        // Each resolution takes the provider's current context instead of creating a new one.
        services.AddTransient<IDbContext>(_ => MimerexContext.DbContextProvider.GetCurrentContext());

        MimerexApi.Init(configuration);
    }

    private static void RegisterByBaseType<TBase>(
        IServiceCollection services,
        ServiceLifetime lifetime,
        Assembly assembly)
    {
        var types = assembly.GetTypes()
            .Where(t => !t.IsAbstract && !t.IsInterface && typeof(TBase).IsAssignableFrom(t));

        foreach (var type in types)
        {
            foreach (var iface in type.GetInterfaces())
            {
                // TryAdd skips a service type that is already registered. If two classes share an
                // interface, the first one scanned wins, and registrations made by AddMimerexApi
                // take precedence.
                services.TryAdd(new ServiceDescriptor(iface, type, lifetime));
            }

            services.TryAdd(new ServiceDescriptor(type, type, lifetime));
        }
    }
}
