using Microsoft.Data.SqlClient;
using Mimerex.API.Common;
using Mimerex.API.Context;
using Mimerex.API.Setting;
using Mimerex.Context;
using Mimerex.Context.Provider;
using Xunit;

namespace Mimerex.Core.Tests;

/// <summary>
/// The sample data as the web app seeds it at the first sign-in (SampleData.InsertSampleData) and
/// drops it from the initial setup (SampleData.RemoveSampleData).
/// </summary>
[Collection("LibraryLifecycle")]
public class SampleDataTests : IClassFixture<SqlServerFixture>
{
    readonly SqlServerFixture server;
    readonly WebHost host;

    public SampleDataTests(SqlServerFixture server)
    {
        this.server = server;
        MimerexContext.DbContextProvider = new AsyncDbContextProvider(() => server.ConnectionString);
        host = new WebHost(server.ConnectionString);
        ProviderSetting.ApplicationContextProvider = host;
    }

    // The web app's request context (017 APIConfig): the signed-in person.
    sealed class WebHost(string connectionString) : IApplicationContextProvider
    {
        public int PersonId;
        public int GetCurrentPersonId() => PersonId;
        public string GetApplicationName() => "WebApp";
        public string GetUserIPAddress() => string.Empty;
        public string GetUserComputerName() => Environment.MachineName;
        public string GetDatabaseName() => string.Empty;
        public string GetOrganization() => string.Empty;
        public string GetConnectionString() => connectionString;
    }

    int Scalar(string sql)
    {
        using var connection = new SqlConnection(server.ConnectionString);
        connection.Open();
        using var command = new SqlCommand(sql, connection);
        return Convert.ToInt32(command.ExecuteScalar());
    }

    // Rows per table (the tests' server answers no catalog views beyond INFORMATION_SCHEMA).
    Dictionary<string, int> Counts()
    {
        var d = new Dictionary<string, int>();
        using var connection = new SqlConnection(server.ConnectionString);
        connection.Open();
        var names = new List<string>();
        using (var command = new SqlCommand("SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE = 'BASE TABLE'", connection))
        using (var r = command.ExecuteReader()) while (r.Read()) names.Add(r.GetString(0));
        foreach (var n in names) try { d[n] = Scalar($"SELECT COUNT(*) FROM dbo.[{n}]"); } catch (SqlException) { }
        return d;
    }

    [Fact]
    public void SampleDataIsInsertedAndRemovedLeavingOwnRows()
    {
        int adminId = Scalar("INSERT dbo.tPerson (sPerson, dPersonCreated) VALUES (N'Admin', GETUTCDATE()); SELECT SCOPE_IDENTITY()");
        // The first administrator holds the administrators' and asset administrators' roles, and the roles
        // those groups are members of (as adding a person to groups refreshes them).
        // (the base rows it builds on, groups, sections, service levels, classes and their templates, are
        // the ones Database/099_data.sql gives a new installation)
        server.Execute($@"
            INSERT dbo.tRolePerson (liRolePersonPersonId, liRolePersonRoleId) SELECT {adminId}, iRoleId FROM dbo.tRole WHERE RoleBehaviorId IN (3, 8) OR bRoleEveryone = 1;
            EXEC dbo.spRefreshRolePersonMembership;
            EXEC dbo.spUpdateHdSectionRightsCache;");
        int ownAccountId = Scalar("INSERT dbo.tAccount (sAccount, dCreated) VALUES (N'Own company', GETUTCDATE()); SELECT SCOPE_IDENTITY()");

        host.PersonId = adminId;
        using var scope = WiringTests.NewScope();
        var before = Counts();
        SampleData.InsertSampleData(adminId);

        Assert.Equal(2, Scalar("SELECT COUNT(*) FROM dbo.tAccount WHERE sAccount LIKE N'% (Sample)'"));
        Assert.Equal(6, Scalar("SELECT COUNT(*) FROM dbo.tPerson WHERE IsSample = 1"));
        Assert.Equal(8, Scalar("SELECT COUNT(*) FROM dbo.tHdTicket WHERE IsSample = 1"));
        Assert.True(Scalar("SELECT COUNT(*) FROM dbo.tblNode WHERE IsSample = 1") > 0);
        Assert.Equal(8, Scalar("SELECT COUNT(*) FROM dbo.tblLicHist"));
        Assert.Equal(4, Scalar("SELECT COUNT(*) FROM dbo.ArticleHdSection") + Scalar("SELECT COUNT(*) FROM dbo.NewsHdSection"));
        Assert.Equal(4, Scalar("SELECT COUNT(*) FROM dbo.TicketTemplateColumnValue"));

        SampleData.RemoveSampleData();

        // Only the signed-in administrator's own person object (the seeding makes one for the user,
        // not as sample data), its profile value and the group-membership audit log remain.
        var after = Counts();
        Assert.Equal(new[] { "NodeCust", "ProfileValue", "RoleMembershipLog", "tblHistory", "tblNode", "tblNodeParent", "tblProperty" },
            after.Where(t => before[t.Key] != t.Value).Select(t => t.Key).OrderBy(t => t, StringComparer.Ordinal));
        Assert.Equal(0, Scalar("SELECT COUNT(*) FROM dbo.tblNode WHERE IsSample = 1"));
        Assert.Equal(ownAccountId, Scalar("SELECT iAccountId FROM dbo.tAccount"));
        Assert.Equal(adminId, Scalar("SELECT iPersonId FROM dbo.tPerson WHERE sPerson = N'Admin'"));
    }
}
