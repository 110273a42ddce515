/*
 * Prepares the library at startup. Init builds the DI container unless a host already set one,
 * registers NLog layout renderers, points Hangfire at that container and adds a Dapper type
 * handler. Hangfire jobs are activated through a nested activator that opens one DI scope per job,
 * so scoped services live as long as a job run and are disposed with it. DisposeLibrary only shuts
 * down NLog.
 */
using Mimerex.API.Setting.Hangfire;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using System;
using Mimerex.API.AI.Infrastructure;
using Dapper;
using Hangfire;

namespace Mimerex.API.Setting;

public static class LibraryLifecycle
{
    public static IServiceProvider? ServiceProvider { get; set; }

    public static void Init()
    {
        // A provider assigned by the host before Init is kept, so the host's registrations are
        // used instead of AddMimerexApi.
        if (ServiceProvider == null)
        {
            ServiceProvider = new ServiceCollection().AddMimerexApi().BuildServiceProvider();
        }

        LogManager.Setup()
            .SetupExtensions(ext =>
            {
                ext.RegisterLayoutRenderer<Mimerex.API.Utils.PropertiesLogFormater>("PropertiesRender");

                ext.RegisterLayoutRenderer<Mimerex.API.Utils.MimerexContextLayoutRenderer>("mimerex-context");
            }); ;
        // This must run after ServiceProvider is set, because ConfigureHangfire skips the
        // activator when the provider is null.
        ConfigureHangfire();
        SqlMapper.AddTypeHandler(new Vector1536Handler());
    }

    public static void DisposeLibrary()
    {
        LogManager.Shutdown();
    }

    public static void ConfigureHangfire()
    {
        if (ServiceProvider != null)
        {
            global::Hangfire.JobActivator.Current = new MimerexJobActivator(ServiceProvider.GetRequiredService<IServiceScopeFactory>());
        }

        global::Hangfire.GlobalConfiguration.Configuration.SetDataCompatibilityLevel(global::Hangfire.CompatibilityLevel.Version_170)
            .UseSimpleAssemblyNameTypeSerializer()
            .UseRecommendedSerializerSettings()
            .UseFilter(new HangfireServerFilter())
            .UseNLogLogProvider();
    }

    sealed class MimerexJobActivator : global::Hangfire.JobActivator
    {
        private readonly IServiceScopeFactory _scopeFactory;

        public MimerexJobActivator(IServiceScopeFactory scopeFactory)
        {
            _scopeFactory = scopeFactory ?? throw new ArgumentNullException(nameof(scopeFactory));
        }

        public override global::Hangfire.JobActivatorScope BeginScope(global::Hangfire.JobActivatorContext context)
        {
            return new MimerexJobActivatorScope(_scopeFactory.CreateScope());
        }
        public override global::Hangfire.JobActivatorScope BeginScope(global::Hangfire.Server.PerformContext context)
        {
            return new MimerexJobActivatorScope(_scopeFactory.CreateScope());
        }
    }

    sealed class MimerexJobActivatorScope : global::Hangfire.JobActivatorScope
    {
        private readonly IServiceScope _scope;

        public MimerexJobActivatorScope(IServiceScope scope)
        {
            _scope = scope ?? throw new ArgumentNullException(nameof(scope));
        }

        public override object Resolve(Type type)
        {
            // Types not registered in the container are still constructed, with constructor
            // arguments taken from the job's scope.
            return ActivatorUtilities.GetServiceOrCreateInstance(_scope.ServiceProvider, type);
        }

        public override void DisposeScope()
        {
            // Hangfire calls this when the job finishes, which releases every scoped service
            // created for it.
            _scope.Dispose();
        }
    }
}
