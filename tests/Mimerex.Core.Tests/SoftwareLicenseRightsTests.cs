using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Mimerex.API.AM;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Context;
using Mimerex.Context.Provider;
using Xunit;

namespace Mimerex.Core.Tests;

/// <summary>
/// Software licence management (the AM License entry points the web app calls) answers from the
/// licence key: with no module activated even an asset administrator may not manage licences.
/// </summary>
[Collection("LibraryLifecycle")]
public class SoftwareLicenseRightsTests : IClassFixture<SqlServerFixture>
{
    readonly SqlServerFixture server;

    public SoftwareLicenseRightsTests(SqlServerFixture server)
    {
        this.server = server;
        MimerexContext.DbContextProvider = new AsyncDbContextProvider(() => server.ConnectionString);
    }

    [Fact]
    public void AssetAdministratorManagesNoLicenceWithoutKey()
    {
        int personId = InsertAssetAdministrator();
        using var scope = WiringTests.NewScope();

        Assert.True(scope.ServiceProvider.GetRequiredService<IPersonRightsService>().HaveGlobalRole(personId, RoleBehavior.BehaviorId.AssetAdministrators, true));
        Assert.False(License.CanUserManageAny(personId));
        // Reading a licence record asks for the module before anything else.
        var refused = Assert.Throws<UnauthorizedAccessException>(() => License.GetById(1));
        Assert.Contains("not activated", refused.Message);
    }

    int InsertAssetAdministrator()
    {
        using var connection = new SqlConnection(server.ConnectionString);
        connection.Open();
        using var command = new SqlCommand(@"
            INSERT INTO dbo.tPerson (sPerson) VALUES (N'Asset admin');
            DECLARE @personId int = SCOPE_IDENTITY();
            INSERT INTO dbo.tRole (sRole, RoleBehaviorId) VALUES (N'Asset administrators', @behavior);
            INSERT INTO dbo.tRolePerson (liRolePersonPersonId, liRolePersonRoleId) VALUES (@personId, SCOPE_IDENTITY());
            SELECT @personId;", connection);
        command.Parameters.AddWithValue("@behavior", (int)RoleBehavior.BehaviorId.AssetAdministrators);
        return (int)command.ExecuteScalar();
    }
}
