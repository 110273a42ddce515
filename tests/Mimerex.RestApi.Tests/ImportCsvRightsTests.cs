using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Mimerex.API.Setting;
using Mimerex.Context;
using Mimerex.Context.DB;
using Mimerex.Context.Provider;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Repositories.Common;
using Mimerex.RestApi.Services.AM.Interfaces;
using Mimerex.RestApi.Services.Common;
using Mimerex.Tests.Shared;
using Xunit;

namespace Mimerex.RestApi.Tests;

/// <summary>
/// The REST API's CSV import of objects as its program wires it (AddMimerexApi, this assembly's
/// services and repositories, the provider handed to LibraryLifecycle), for a signed-in person on a
/// fresh database: only an asset administrator, or a configurator with the right to create objects
/// under the target object, gets past the rights check.
/// </summary>
// The static LibraryLifecycle provider and connection delegates are shared, so these tests run one after another.
[Collection("LibraryLifecycle")]
public class ImportCsvRightsTests
{
    readonly string connectionString = TestSqlServer.NewDatabase("restam");

    int Scalar(string sql)
    {
        using var connection = new SqlConnection(connectionString);
        connection.Open();
        using var command = new SqlCommand(sql, connection);
        return Convert.ToInt32(command.ExecuteScalar());
    }

    int NewPerson(string name) => Scalar($@"INSERT dbo.tPerson (sPerson, sPersonEmail, bPersonSystem, bHidden, bPersonGuest, bPersonAccountDisabled, bPersonShared, App, IsSample, iPersonLocaleId, PersonBehaviorId, dPersonCreated)
        VALUES (N'{name}', N'{name}@example.test', 0, 0, 0, 0, 0, 0, 0, 1033, 1, GETUTCDATE()); SELECT SCOPE_IDENTITY()");

    static IImportCsvService ImportCsvServiceFor(IServiceScope scope, int personId)
    {
        new HttpContextAccessor().HttpContext = new DefaultHttpContext
        {
            User = new ClaimsPrincipal(new ClaimsIdentity([new Claim("personId", personId.ToString())], "Basic"))
        };
        return scope.ServiceProvider.GetRequiredService<IImportCsvService>();
    }

    [Fact]
    public async Task ImportIsRefusedWithoutTheRightAndPassesForAConfiguratorWhoMayCreateUnderTheObject()
    {
        int readerId = NewPerson("reader");
        int configuratorId = NewPerson("configurator");
        int assetManagersId = Scalar("INSERT dbo.tRole (sRole, RoleBehaviorId) VALUES (N'Asset managers', 11); SELECT SCOPE_IDENTITY()");
        Scalar($"INSERT dbo.tRolePerson (liRolePersonPersonId, liRolePersonRoleId) VALUES ({configuratorId}, {assetManagersId}); SELECT 1");
        int parentId = Scalar("INSERT dbo.tblNode (txtName, lintClassId, IsActive) VALUES (N'Store', 42, 1); SELECT SCOPE_IDENTITY()");

        MimerexContext.DbContextProvider = new AsyncDbContextProvider(() => connectionString);
        // As the REST API's SetUpDI does: the library, then this assembly's services and repositories.
        var services = new ServiceCollection();
        services.AddMimerexApi();
        foreach (var type in typeof(BaseService).Assembly.GetTypes().Where(t => !t.IsAbstract && !t.IsInterface
            && (typeof(BaseService).IsAssignableFrom(t) || typeof(BaseRepository).IsAssignableFrom(t))))
        {
            foreach (var contract in type.GetInterfaces())
            {
                services.TryAdd(new ServiceDescriptor(contract, type, ServiceLifetime.Transient));
            }
        }
        services.AddTransient<IDbContext>(_ => MimerexContext.DbContextProvider.GetCurrentContext());
        LibraryLifecycle.ServiceProvider = services.BuildServiceProvider();
        LibraryLifecycle.Init();
        using var scope = LibraryLifecycle.ServiceProvider.CreateScope();

        var refused = await Assert.ThrowsAsync<ForbiddenException>(() => ImportCsvServiceFor(scope, readerId)
            .ImportCsv(new ImportCsv { CreateUnderObjectId = parentId, ContentCsv = "Name\nPC-1" }));
        Assert.Equal("User does not have permission to import CSV.", refused.Message);

        // The configurator passes the rights check and meets the next one, on the content.
        var next = await Assert.ThrowsAsync<BadRequestException>(() => ImportCsvServiceFor(scope, configuratorId)
            .ImportCsv(new ImportCsv { CreateUnderObjectId = parentId, ContentCsv = "" }));
        Assert.Equal("contentCsv must have a value", next.Message);
    }
}
