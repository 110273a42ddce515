using Microsoft.Data.SqlClient;
using Mimerex.ActivationKey;
using Mimerex.ActivationKey.Modules;
using Xunit;

namespace Mimerex.Core.Tests;

/// <summary>
/// The licence key (018): its format is not in the code, so a key is read but never accepted and
/// no module is ever activated.
/// </summary>
public class ActivationKeyTests : IClassFixture<SqlServerFixture>
{
    readonly SqlServerFixture server;

    public ActivationKeyTests(SqlServerFixture server)
    {
        this.server = server;
    }

    // As the programs load it (ActivationKeyRepository, ActivationHelper): from tDb on a scope's connection.
    [Fact]
    public void StoredKeyIsReadButActivatesNothing()
    {
        server.Execute("UPDATE dbo.tDb SET sDbActivation = N'QK7F-2M9X-TT41-88AA'");

        var key = new Mimerex.ActivationKey.ActivationKey();
        using (var connection = new SqlConnection(server.ConnectionString))
        {
            connection.Open();
            key.LoadKey(connection, null);
        }

        Assert.Equal("QK7F-2M9X-TT41-88AA", key.Content);
        Assert.False(key.isKeyLoaded());
        Assert.All(new[] { 1253, 1443, 428, 2890, 2675, 165 }, module => Assert.False(key.CheckModuleValidity(module)));
        Assert.Null(key.GetModule(AssetLicense.MODULENUMBER));
        Assert.Empty(key.GetAllActivatedModules());
    }

    // As the licence page takes a typed key (LicenseEnterKeyModel): refused, and still nothing loaded.
    [Fact]
    public void EnteredKeyIsRefused()
    {
        var key = new Mimerex.ActivationKey.ActivationKey();

        Assert.Throws<ActivationKeyException>(() => key.LoadKey("QK7F-2M9X-TT41-88AA"));
        Assert.False(key.isKeyLoaded());
        Assert.False(key.isSaasKey());
        Assert.Empty(key.GetAllActivatedModules());
    }
}
