using Microsoft.Extensions.DependencyInjection;
using Mimerex.API.AM.Repository.Interfaces;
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
/// The core library as the programs wire it: services.AddMimerexApi(), one scope per unit of work,
/// the database context from MimerexContext's provider.
/// </summary>
public class WiringTests : IClassFixture<SqlServerFixture>
{
    readonly SqlServerFixture server;

    public WiringTests(SqlServerFixture server)
    {
        this.server = server;
        MimerexContext.DbContextProvider = new AsyncDbContextProvider(() => server.ConnectionString);
    }

    static IServiceScope NewScope() => new ServiceCollection().AddMimerexApi().BuildServiceProvider().CreateScope();

    [Fact]
    public void RepositoriesAndServicesResolve()
    {
        using var scope = NewScope();
        var services = scope.ServiceProvider;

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
        server.Execute("UPDATE dbo.tDb SET sDbActivation = N'QK7F-2M9X-TT41-88AA'");

        using var scope = NewScope();
        var activation = scope.ServiceProvider.GetRequiredService<IActivationKeyService>();

        Assert.False(activation.IsKeyLoaded());
        Assert.False(activation.IsSdActivated());
        Assert.False(activation.IsAmActivated());
        Assert.False(activation.IsSDAdvancedWorkflowActivated());
        Assert.False(activation.IsModuleActivated(ModuleInfo.ModuleId.EndpointManagementConnectors));
        Assert.Null(activation.GetModule((int)ModuleInfo.ModuleId.AM));
    }
}
