/*
 * Exercises the SCIM group provider against the fixture's database. The constructor points the
 * database context at the fixture and installs a host context with no signed-in person. Each test
 * wires a new scope before it creates a provider for a numeric tenant. Groups are created, read
 * back and deleted through the provider's async calls. The tests check that a tenant sees only its
 * own groups and that a group's members are stored on its role.
 */
using Microsoft.SCIM;
using Mimerex.API.Context;
using Mimerex.API.Setting;
using Mimerex.Context;
using Mimerex.Context.Provider;
using Mimerex.Scim.Providers;
using Mimerex.Scim.Utils;
using Xunit;

namespace Mimerex.Core.Tests;

/// <summary>
/// 013's SCIM group provider, as a SCIM host hands it a tenant: groups are the tenant's roles,
/// stored through the core library as the programs wire it.
/// </summary>
[Collection("LibraryLifecycle")]
public class ScimGroupTests : IClassFixture<SqlServerFixture>
{
    readonly SqlServerFixture server;

    public ScimGroupTests(SqlServerFixture server)
    {
        this.server = server;
        MimerexContext.DbContextProvider = new AsyncDbContextProvider(() => server.ConnectionString);
        ProviderSetting.ApplicationContextProvider = new ScimHost(server.ConnectionString);
    }

    [Fact]
    public async Task CreatedGroupIsTheTenantsRole_SecondOfTheSameNameIsADuplicate()
    {
        using var scope = WiringTests.NewScope();
        // Each test uses its own tenant number and display name, since all tests of the class
        // share one database.
        var provider = new GroupProvider(7);

        // The trailing strings are correlation identifiers passed to each call, and each call here
        // uses a different one.
        var created = await provider.CreateAsync(new Core2Group { DisplayName = "Scim printers", ExternalIdentifier = "ext-1" }, "c1");
        var read = (Core2Group)await provider.RetrieveAsync(new ResourceRetrievalParameters
            { ResourceIdentifier = new ResourceIdentifier { Identifier = created.Identifier } }, "c2");

        Assert.Equal("Scim printers", read.DisplayName);
        Assert.Equal(7, read.TenantId);
        Assert.Equal("ext-1", read.ExternalIdentifier);
        await Assert.ThrowsAsync<DuplicateException>(() => provider.CreateAsync(new Core2Group { DisplayName = "Scim printers" }, "c3"));
    }

    [Fact]
    public async Task AnotherTenantsGroupIsNeitherSeenNorDeleted()
    {
        using var scope = WiringTests.NewScope();
        var created = await new GroupProvider(8).CreateAsync(new Core2Group { DisplayName = "Scim tenant 8" }, "c1");
        var id = new ResourceIdentifier { Identifier = created.Identifier };
        var other = new GroupProvider(9);

        // Reading another tenant's group is answered as not found and deleting it as forbidden.
        // The last assertion shows the group still exists for tenant 8.
        var notFound = await Assert.ThrowsAsync<HttpException>(() => other.RetrieveAsync(new ResourceRetrievalParameters { ResourceIdentifier = id }, "c2"));
        var forbidden = await Assert.ThrowsAsync<HttpException>(() => other.DeleteAsync(id, "c3"));

        Assert.Equal(404, notFound.StatusCode);
        Assert.Equal(403, forbidden.StatusCode);
        Assert.NotNull(await new GroupProvider(8).RetrieveAsync(new ResourceRetrievalParameters { ResourceIdentifier = id }, "c4"));
    }

    [Fact]
    public async Task CreatedGroupGetsItsMemberOnceRegistrationIsClosed()
    {
        // A registered installation: the first-run registration is closed.
        server.Execute("UPDATE dbo.tProperty SET iPropertyValue = 0 WHERE sProperty = N'AllowRegistration'");
        // The property update comes first, so it is already in place for everything the scope and
        // the provider do.
        using var scope = WiringTests.NewScope();
        var personId = API.Common.Person.Create("Scim member", "scim.member", "scim.member@example.com", null, null);

        // A member is given by the person's id as a string, the form SCIM member values take.
        var created = await new GroupProvider(10).CreateAsync(new Core2Group { DisplayName = "Scim with member", Members = new[] { new Member { Value = personId.ToString() } } }, "c1");

        // The group's identifier is turned back into a role through Role.FromRoleString so that
        // the role's members can be listed.
        Assert.Contains(API.Common.Role.GetMembers(Role.FromRoleString(created.Identifier)), p => p.iPersonId == personId);
    }

    /// <summary>The SCIM host's context: no person signs in, the audit log names the application.</summary>
    sealed class ScimHost(string connectionString) : IApplicationContextProvider
    {
        public int GetCurrentPersonId() => 0;
        public string GetApplicationName() => "Scim";
        public string GetUserIPAddress() => string.Empty;
        public string GetUserComputerName() => Environment.MachineName;
        public string GetDatabaseName() => string.Empty;
        public string GetOrganization() => string.Empty;
        public string GetConnectionString() => connectionString;
    }
}
