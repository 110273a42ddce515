using Castle.Windsor;
using Castle.Windsor.Installer;
using Castle.MicroKernel.Lifestyle;
using System.Reflection;
using Mimerex.API;
using Mimerex.API.Common;
using Mimerex.API.Internal;
using Mimerex.API.Setting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Builder;

namespace Mimerex.WebApp.Infrastructure.DI
{
    /// <summary>
    /// Helpers that set up the Castle Windsor container and give each request its own scope.
    /// </summary>
    public static class CastleWindsorHelpers
    {
        /// <summary>
        /// Use, when DI is in use.
        /// </summary>
        public static Func<Microsoft.AspNetCore.Http.HttpContext, Microsoft.AspNetCore.Http.RequestDelegate, System.Threading.Tasks.Task> CastleWindsorScopeMiddleware()
        {
            return async (ctx, next) =>
            {
                var container = ctx.Request.HttpContext.RequestServices
                    .GetService<IWindsorContainer>();

                // Each request runs in its own scope, so scoped components live only for that
                // request and are released after it.
                using (container.BeginScope())
                {
                    await next(ctx);
                }
            };
        }

        /// <summary>
        /// Install DI container and assemblies, call this as the first one in startup configuration - inside IHostBuilder.ConfigureServices, SetUpDI and SetUpDICustom
        /// </summary>
        public static void SetUpDI(this WebApplicationBuilder builder, IConfiguration configuration)
        {
            var container = new WindsorContainer();
            // Stored statically so SetUpDICustom and other code can reach this container.
            LibraryLifecycle.CurrentContainer = container;

            builder.Host.UseWindsorContainerServiceProvider(container);

            // Installs from the assembly that called this method, so it must be called from the
            // web app's startup.
            container.Install(FromAssembly.Instance(Assembly.GetCallingAssembly()));

            // Config the library
            APIConfig.ConfigureMimerexAPI(configuration);
        }

        /// <summary>
        /// Install DI container and assemblies and register custom forms, call this as on of the first one in startup configuration - inside IHostBuilder.ConfigureServices, after SetUpDI
        /// </summary>
        /// <param name="customAssembly">The assembly to scan for custom forms. This is the assembly reference the Startup class is in.</param>
        public static void SetUpDICustom(this WebApplicationBuilder builder, Assembly customAssembly)
        {
            // A null assembly is skipped, so no custom forms are registered.
            if (customAssembly != null)
            {
                // Depends on SetUpDI having run first to set the container.
                var container = LibraryLifecycle.CurrentContainer;
                TenantDiagnosticsLog.Get().Info("Installing custom forms.");
                container.Install(FromAssembly.Instance(customAssembly));
                TenantDiagnosticsLog.Get().Info("Registering custom forms.");
                // Registers every type in the Custom namespace or its sub-namespaces, non-public
                // types included, as itself with scoped lifetime.
                container.Register(Castle.MicroKernel.Registration.Classes.FromAssembly(customAssembly)
                                    .IncludeNonPublicTypes()
                                    .InNamespace("Mimerex.WebApp.Custom", true)
                                    .WithServiceSelf()
                                    .LifestyleScoped()
                                );
                TenantDiagnosticsLog.Get().Info("Custom forms were installed and registered.");
            }
        }
    }
}
