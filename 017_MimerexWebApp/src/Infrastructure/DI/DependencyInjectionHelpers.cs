/*
 * Registers application types in the ASP.NET Core container by scanning assemblies for concrete
 * top-level classes with a public constructor in given namespaces. SetUpDI scans the calling
 * WebApp assembly: it registers controllers as themselves, and services and repositories as every
 * interface they implement plus themselves, all scoped. It also adds the auth event handlers, an
 * IDbContext from the current context provider and the API configuration. SetUpDICustom applies
 * the same scan to the compiled custom-forms assembly, and SetUpHttpClients adds named HTTP
 * clients.
 */
using System.Reflection;
using Mimerex.API.Internal;
using Mimerex.API.Setting;
using Mimerex.Context;
using Mimerex.Context.DB;
using Mimerex.WebApp.Infrastructure.Auth;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Mimerex.WebApp.Infrastructure.DI
{
    public static class DependencyInjectionHelpers
    {
        public static void SetUpDI(this WebApplicationBuilder builder, IConfiguration configuration)
        {
            var services = builder.Services;

            services.AddMimerexApi();

            // GetCallingAssembly gives the assembly whose code called SetUpDI, so that assembly,
            // not this one's caller chain, is the one scanned.
            var callingAssembly = Assembly.GetCallingAssembly();

            // Register controllers and services from the current (WebApp) assembly

            // Controllers: only classes in Mimerex.WebApp.Controllers
            RegisterNamespaceAsSelf(services, callingAssembly, "Mimerex.WebApp.Controllers", ServiceLifetime.Scoped);

            // Services: only classes in Mimerex.WebApp.Service and sub-namespaces
            RegisterNamespaceWithInterfaces(services, callingAssembly, "Mimerex.WebApp.Service", ServiceLifetime.Scoped);

            // Repository: only classes in Mimerex.WebApp.Repository and sub-namespaces
            RegisterNamespaceWithInterfaces(services, callingAssembly, "Mimerex.WebApp.Repository", ServiceLifetime.Scoped);

            services.AddScoped<CookieAuthenticationEventsMimerex>();
            services.AddScoped<EntraIdAuthenticationEventsMimerex>();

            // The factory runs at first resolution in each scope, so each request gets whatever
            // context the provider reports as current at that moment.
            services.AddScoped<IDbContext>(_ => MimerexContext.DbContextProvider.GetCurrentContext());

            APIConfig.ConfigureMimerexAPI(configuration);
        }

        /// <summary>
        /// Registers controllers from an optional custom extension assembly.
        /// </summary>
        public static void SetUpDICustom(this WebApplicationBuilder builder, Assembly customAssembly)
        {
            // Register controllers and services from the custom extension assembly
            if (customAssembly == null) return;
            TenantDiagnosticsLog.Get().Info("Installing custom forms.");

            // Controllers: only classes in Mimerex.WebApp.Custom and sub-namespaces
            RegisterNamespaceAsSelf(builder.Services, customAssembly, "Mimerex.WebApp.Custom", ServiceLifetime.Scoped);

            TenantDiagnosticsLog.Get().Info("Custom forms were installed and registered.");
        }


        #region Private: DI registration helper functions
        /// <summary>
        /// Nested types and types with no public instance constructor are skipped; types with a
        /// null namespace are filtered out so StartsWith below never runs on null.
        /// </summary>
        private static bool IsDiRegistrable(Type t)
        {
            return t.IsClass
                && !t.IsAbstract
                && !t.IsInterface
                && !t.IsEnum
                && !t.IsValueType
                && !t.IsNested
                && t.Namespace != null
                && t.GetConstructors(BindingFlags.Public | BindingFlags.Instance).Length > 0;
        }

        private static void RegisterNamespaceAsSelf(IServiceCollection services, Assembly assembly, string ns, ServiceLifetime lifetime)
        {
            // A type matches on its exact namespace or a dot-separated prefix:
            // "Mimerex.WebApp.Custom" matches Mimerex.WebApp.Custom.Orders but not
            // Mimerex.WebApp.CustomX.
            var types = assembly.GetTypes()
                .Where(t => IsDiRegistrable(t) && (t.Namespace == ns || t.Namespace.StartsWith(ns + ".", StringComparison.Ordinal)));

            foreach (var type in types)
            {
                // TryAdd leaves an existing registration of the same service type in place,
                // whatever its lifetime.
                services.TryAdd(new ServiceDescriptor(type, type, lifetime));
            }
        }

        private static void RegisterNamespaceWithInterfaces(IServiceCollection services, Assembly assembly, string ns, ServiceLifetime lifetime)
        {
            var types = assembly.GetTypes()
                .Where(t => IsDiRegistrable(t) && (t.Namespace == ns || t.Namespace.StartsWith(ns + ".", StringComparison.Ordinal)));

            foreach (var type in types)
            {
                foreach (var iface in type.GetInterfaces())
                {
                    // GetInterfaces includes inherited interfaces, so IDisposable and the like get
                    // registered too; an interface implemented by two scanned classes gets two
                    // descriptors, and a single resolve returns the later one.
                    if (!services.Any(sd => sd.ServiceType == iface && sd.ImplementationType == type))
                    {
                        services.Add(new ServiceDescriptor(iface, type, lifetime));
                    }
                }
                // Always add as self if not already present
                services.TryAdd(new ServiceDescriptor(type, type, lifetime));
            }
        }
        #endregion


        public static void SetUpHttpClients(this IServiceCollection services)
        {
            // Both named clients send the process's default credentials; the connection-check
            // client times out after 10 seconds, the other keeps the default timeout.
            services.AddHttpClient("CustomAppsWebService").ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler { UseDefaultCredentials = true });
            services.AddHttpClient("SettingsConnectionCheck", client => client.Timeout = TimeSpan.FromSeconds(10)).ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler { UseDefaultCredentials = true });

            services.AddHttpClient(); // Add IHttpClientFactory service instead of creating your own instances an calling dispose.
        }
    }
}
