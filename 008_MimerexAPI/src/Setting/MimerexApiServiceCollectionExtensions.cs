/*
 * Registers the API's services into an IServiceCollection. AddMimerexApi runs the groups in a
 * fixed order. Repositories are found by reflection and added unconditionally. Explicit service
 * registrations come next. Reflection-found services are added last, and only where no
 * registration for that type exists yet, so the explicit choices win. Contexts and the database
 * context come from static factories, and the custom-apps clients pick their implementation at
 * resolve time from a property value or a host-set override.
 */
using Mimerex.Context.Configuration;
using Mimerex.Context.DB;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using System.Data;
using System.Reflection;
using Mimerex.API.AI.Infrastructure;
using Mimerex.API.AI.Infrastructure.Interfaces;
using Mimerex.API.AI.Service.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Context;
using Mimerex.API.Context.Factories;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Setting;

public static class MimerexApiServiceCollectionExtensions
{
    public static IServiceCollection AddMimerexApi(this IServiceCollection services)
    {
        RegisterRepositories(services);
        RegisterServices(services);
        RegisterContexts(services);
        RegisterUtils(services);
        RegisterFactories(services);
        RegisterHttpClients(services);
        return services;
    }

    private static void RegisterRepositories(IServiceCollection services)
    {
        // Every concrete RepositoryBase subclass in this assembly is registered as scoped, once
        // under each interface it implements and once under its own type.
        RegisterByBaseType<RepositoryBase>(services, ServiceLifetime.Scoped, typeof(MimerexApiServiceCollectionExtensions).Assembly);
    }

    private static void RegisterServices(IServiceCollection services)
    {
        services.AddScoped<IRightsChangeLoggerService, RightsChangeLoggerService>();
        services.AddScoped<ITicketTypeService, Mimerex.API.SD.Service.TicketTypeService>();
        services.AddTransient<ICsvImporter, Mimerex.API.AM.Service.CsvImporter>();
        services.AddTransient<IActService, Mimerex.API.SD.Service.ActService>();
        services.AddSingleton<IAIAssistantLoggerHelperService, Mimerex.API.AI.Service.AIAssistantLoggerHelperService>();
        // The implementation is chosen on each resolution. An empty CustomAppsWebServiceUrl
        // property yields the VoidCustomAppsWebService; otherwise the container builds the
        // CustomAppsClientService registered below.
        services.AddTransient<IInternalCustomAppsClientService>(sp => {
            if (String.IsNullOrEmpty(sp.GetRequiredService<Mimerex.API.Common.Repository.Interfaces.IPropertyRepository>().CustomAppsWebServiceUrl.Value))
                return new Mimerex.API.Common.Service.VoidCustomAppsWebService(
                    sp.GetRequiredService<Mimerex.API.Common.Repository.Interfaces.IMSEntraTenantRepository>(),
                    sp.GetRequiredService<IHttpClientFactory>()
                );
            else
                return sp.GetRequiredService<Mimerex.API.Common.Service.CustomAppsClientService>();
        });

    // A client set on ProviderSetting by the host replaces the container-built one. Because the
    // registration is transient, the check runs on every resolution, so a later assignment also
    // takes effect.
    services.AddTransient<ICustomAppsClientService>(sp => {
        if (ProviderSetting.CustomAppsClientService != null)
            return ProviderSetting.CustomAppsClientService;
        else
            return sp.GetRequiredService<IInternalCustomAppsClientService>();
    });

    // The concrete type is registered so the factory above can resolve it, and each resolution
    // gets a new instance.
    services.AddTransient<Mimerex.API.Common.Service.CustomAppsClientService>();

    // TryAdd leaves any service type that is already registered untouched. For example, a
    // ServiceBase type implementing ITicketTypeService would not replace the TicketTypeService
    // mapping above, and interfaces already claimed by repositories keep their repository.
    RegisterByBaseTypeTry<ServiceBase>(services, ServiceLifetime.Scoped, typeof(MimerexApiServiceCollectionExtensions).Assembly);
    }

    private static void RegisterContexts(IServiceCollection services)
    {
        services.AddScoped<IWebServiceContext, WebServiceContext>();
        services.AddScoped<IClearableWebServiceEvent, WebServiceEvent>();
        // Each scope gets its own IDbContext from the static DbContextFactory rather than through
        // constructor injection.
        services.AddScoped<IDbContext>(_ => DbContextFactory.GetDbContext()); ;
        services.AddScoped<IWebhookContext, WebhookContext>();
        services.AddScoped<IWebhookEvent, WebhookEvent>();
        // Both singletons are read from static sources once, on first resolution, and the same
        // instance is reused afterwards.
        services.AddSingleton<IExternalConfiguration>(_ => ConfigurationFactory.ProvideConfiguration());
        services.AddSingleton<IDbContextProvider>(_ => Mimerex.Context.MimerexContext.DbContextProvider);
    }

    private static void RegisterUtils(IServiceCollection services)
    {
        services.AddTransient<IExceptionLog, ExceptionLog>();
        // Each resolution gets a new SqlConnection with no connection string set, so callers
        // assign one before opening it.
        services.AddTransient<IDbConnection>(_ => new SqlConnection());
    }

    private static void RegisterFactories(IServiceCollection services)
    {
        services.AddScoped<IClearableWebServiceEventFactory, ClearableWebServiceEventFactory>();
        services.AddSingleton<ItPropertyRepositoryFactory, TPropertyRepositoryFactory>();
        services.AddScoped<IPersonServiceFactory, PersonServiceFactory>();
        services.AddScoped<IStateChangeServiceFactory, Mimerex.API.SD.Service.StateChangeServiceFactory>();
        services.AddScoped<IEmailServiceFactory, Mimerex.API.SD.Service.EmailServiceFactory>();
        services.AddScoped<IChangeStateDependencyFactory, Mimerex.API.SD.Service.ChangeStateDependencyFactory>();
        services.AddScoped<ITicketServiceFactory, Mimerex.API.SD.Service.TicketServiceFactory>();
        services.AddScoped<INotificationServiceFactory, Mimerex.API.SD.Service.NotificationServiceFactory>();
        services.AddScoped<ITicketTypeServiceFactory, Mimerex.API.SD.Service.TicketTypeServiceFactory>();
        services.AddScoped<IWebhookEventFactory, WebhookEventFactory>();
        services.AddTransient<IAIClientFactory, AIClientFactory>();
    }

    private static void RegisterByBaseType<TBase>(IServiceCollection services, ServiceLifetime lifetime, Assembly assembly)
    {
        // GetTypes throws ReflectionTypeLoadException if any type in the assembly cannot be
        // loaded.
        var types = assembly.GetTypes().Where(t => !t.IsAbstract && !t.IsInterface && typeof(TBase).IsAssignableFrom(t));

        foreach (var type in types)
        {
            foreach (var interfaceType in type.GetInterfaces())
            {
                // Add appends even when the interface is already registered. A single-service
                // resolve then returns the last registration, and an IEnumerable resolve returns
                // all of them. Inherited interfaces are included too.
                services.Add(new ServiceDescriptor(interfaceType, type, lifetime));
            }

            // Also register the concrete type itself
            services.Add(new ServiceDescriptor(type, type, lifetime));
        }
    }

    private static void RegisterByBaseTypeTry<TBase>(IServiceCollection services, ServiceLifetime lifetime, Assembly assembly)
    {
        var types = assembly.GetTypes().Where(t => !t.IsAbstract && !t.IsInterface && typeof(TBase).IsAssignableFrom(t));

        foreach (var type in types)
        {
            foreach (var interfaceType in type.GetInterfaces())
            {
                services.TryAdd(new ServiceDescriptor(interfaceType, type, lifetime));
            }

            // Also register the concrete type itself
            services.TryAdd(new ServiceDescriptor(type, type, lifetime));
        }
    }

    private static void RegisterHttpClients(IServiceCollection services)
    {
        // Standard HTTP client for CustomAppsClient with custom timeout and HttpClientHandler
        services.AddHttpClient("CustomAppsClient", client =>
        {
            // Normal calls get twenty minutes, while the health-check client below fails after ten
            // seconds.
            client.Timeout = TimeSpan.FromMinutes(20);
        }).ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
        {
            UseDefaultCredentials = true
        });

        // HTTP client for health checks with short timeout
        services.AddHttpClient("CustomAppsHealthCheckClient", client =>
        {
            // UseDefaultCredentials sends the process account's credentials to servers that ask
            // for Windows authentication.
            client.Timeout = TimeSpan.FromSeconds(10);
        }).ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
        {
            UseDefaultCredentials = true,
        });
    }
}
