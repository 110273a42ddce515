/*
 * Checks the library's wiring against the fixture's database. The constructor points the database
 * context at the fixture. NewScope, which the other test classes also call, builds a fresh service
 * provider, publishes it through LibraryLifecycle, initialises it and opens a scope. The tests
 * then resolve repositories and services by interface and use them.
 */
using Microsoft.Extensions.DependencyInjection;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Setting;
using Mimerex.Context;
using Mimerex.Context.Provider;
using Mimerex.Global;
using Xunit;

namespace Mimerex.Core.Tests;

/// <summary>
/// The core library as the programs wire it: services.AddMimerexApi(), the provider handed to
/// LibraryLifecycle and Init() (the static entry points resolve through it), one scope per unit of
/// work, the database context from MimerexContext's provider.
/// </summary>
[Collection("LibraryLifecycle")]
public class WiringTests : IClassFixture<SqlServerFixture>
{
    readonly SqlServerFixture server;

    public WiringTests(SqlServerFixture server)
    {
        this.server = server;
        MimerexContext.DbContextProvider = new AsyncDbContextProvider(() => server.ConnectionString);
    }

    /// <summary>
    /// Each call replaces the process-wide LibraryLifecycle.ServiceProvider. For that reason the
    /// classes that call it share the LibraryLifecycle collection, and xUnit does not run them in
    /// parallel.
    /// </summary>
    internal static IServiceScope NewScope()
    {
        var services = new ServiceCollection();
        services.AddMimerexApi();
        // The provider is set before Init() runs, so Init() and the static entry points work from
        // this provider, and the scope is taken from it too.
        LibraryLifecycle.ServiceProvider = services.BuildServiceProvider();
        LibraryLifecycle.Init();
        return LibraryLifecycle.ServiceProvider.CreateScope();
    }

    [Fact]
    public void RepositoriesAndServicesResolve()
    {
        using var scope = NewScope();
        var services = scope.ServiceProvider;

        // Types are compared by name, so the test needs no reference to the concrete classes.
        Assert.Equal("TicketRepository", services.GetRequiredService<ITicketRepository>().GetType().Name);
        Assert.Equal("PersonRepository", services.GetRequiredService<IPersonRepository>().GetType().Name);
        Assert.Equal("ObjectRepository", services.GetRequiredService<IObjectRepository>().GetType().Name);
        Assert.Equal("SectionRepository", services.GetRequiredService<ISectionRepository>().GetType().Name);
        Assert.Equal("SectionService", services.GetRequiredService<ISectionService>().GetType().Name);
        Assert.Equal("TicketService", services.GetRequiredService<ITicketService>().GetType().Name);
    }

    [Fact]
    public void StoredKeyLeavesEveryModuleNotActivated()
    {
        // The key is written before the scope is built, so the activation service can find the
        // stored value.
        server.Execute("UPDATE dbo.tDb SET sDbActivation = N'QK7F-2M9X-TT41-88AA'");

        using var scope = NewScope();
        var activation = scope.ServiceProvider.GetRequiredService<IActivationKeyService>();

        Assert.False(activation.IsKeyLoaded());
        Assert.False(activation.IsSdActivated());
        Assert.False(activation.IsAmActivated());
        Assert.False(activation.IsSDAdvancedWorkflowActivated());
        Assert.False(activation.IsModuleActivated(ModuleInfo.ModuleId.EndpointManagementConnectors));
        Assert.Null(activation.GetModule((int)ModuleInfo.ModuleId.AM));
        // The static entry point takes the same answer through ActionInvoker.
        Assert.False(Activation.IsModuleActivated(ModuleInfo.ModuleId.Sd));
    }

    [Fact]
    public void RepositoryStoresARowThroughDapperContrib()
    {
        using var scope = NewScope();
        var applications = scope.ServiceProvider.GetRequiredService<IApplicationRepository>();

        // Insert returns the new row's id, and GetById reads that id back to check the stored
        // values.
        int id = applications.Insert(new App { Name = "Wiring", Description = "stored by the test", Version = 3 });

        Assert.True(id > 0);
        var stored = applications.GetById(id);
        Assert.Equal("Wiring", stored.Name);
        Assert.Equal(3, stored.Version);
    }
}
