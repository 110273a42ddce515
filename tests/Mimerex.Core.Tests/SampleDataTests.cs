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
        // What an installed database holds and the sample data builds on: the built-in groups it
        // grants, sections 2 (Technical support) and 3 (Coffee break) and their service levels.
        server.Execute(@"
            SET IDENTITY_INSERT dbo.tRole ON;
            INSERT dbo.tRole (iRoleId, sRole, RoleBehaviorId) VALUES (17, N'Operators', 1), (29, N'Integration', 1), (1001, N'Section administrators', 1), (1002, N'Solvers', 1), (1003, N'Object editors', 1);
            SET IDENTITY_INSERT dbo.tRole OFF;
            SET IDENTITY_INSERT dbo.TicketType ON;
            INSERT dbo.TicketType (id, TicketType) VALUES (1, N'Request');
            SET IDENTITY_INSERT dbo.TicketType OFF;
            INSERT dbo.TicketState (TicketState, TicketStateBehaviorId, TicketTypeId, CustomMessageForApproverTemplate) SELECT s, b, 1, N'Please approve the request.'
                FROM (VALUES (N'New', 1), (N'Assigned', 2), (N'Resolved', 3), (N'Closed', 11)) v(s, b);
            SET IDENTITY_INSERT dbo.TicketRelationType ON;
            INSERT dbo.TicketRelationType (id, BeginName, EndName, Directional) VALUES (2, N'Parent', N'Child', 1), (3, N'Sub', N'Super', 1);
            SET IDENTITY_INSERT dbo.TicketRelationType OFF;
            INSERT dbo.tHdSection (iHdSectionId, sHdSection, TicketTypeId) VALUES (2, N'Technical support', 1), (3, N'Coffee break', 1);
            SET IDENTITY_INSERT dbo.tSla ON;
            INSERT dbo.tSla (iSlaId, sSla) VALUES (1, N'Standard'), (3, N'Standard'), (4, N'High'), (8, N'Low');
            SET IDENTITY_INSERT dbo.tSla OFF;
            INSERT dbo.tblClass (intClassId, bComputer) SELECT value, 0 FROM string_split('5,21,30,37,42,46,47,50,51,58,59,63,64,65,68,79,80,5039', ',');
            UPDATE dbo.tblClass SET bComputer = 1 WHERE intClassId IN (5, 47, 50);
            INSERT dbo.tblNode (lintClassId, txtName, IsActive, IsHidden) VALUES (3, N'Templates', 1, 1);
            INSERT dbo.tblNode (lintClassId, txtName, IsActive, IsTemplate, lintParentId) SELECT intClassId, N'Template', 1, 1, SCOPE_IDENTITY() FROM dbo.tblClass WHERE intClassId <> 3;
            INSERT dbo.tblKind (txtName, intKindCode, KindDataTypeId) VALUES (N'Name', 0, 1), (N'Host name', 3, 1), (N'Serial number', 12, 1),
                (N'Manufacturer', 16, 1), (N'Supplier', 38, 1), (N'Purchase date', 40, 2), (N'Description', 42, 1), (N'Email', 46, 1),
                (N'Organization', 48, 1), (N'Login', 54, 1), (N'Model', 96, 1), (N'Warranty until', 106, 2), (N'Responsible person', 145, 4),
                (N'Azure SQL database', 10005, 1), (N'Azure SQL server', 10006, 1), (N'Department', 10012, 1), (N'Price', 10024, 1),
                (N'Resource group', 10025, 1), (N'Room', 10026, 1), (N'User', 10043, 1);
            INSERT dbo.tColumn (sTable, sColumn, sTitle, sType) VALUES (N'NodeRelationCust', N'ProbabilityOfVulnerabilityBeingExploited', N'Probability', N'int'),
                (N'tHdTicket', N'mHdTicketNotice', N'Description', N'nvarchar');
            UPDATE c SET DefaultObjectTemplateNodeId = n.intNodeId FROM dbo.tblClass c JOIN dbo.tblNode n ON n.lintClassId = c.intClassId AND n.IsTemplate = 1;");
        // The first administrator holds the administrators' and asset administrators' roles.
        server.Execute($@"
            INSERT dbo.RoleBehavior (id, Name) VALUES (8, N'AssetAdministrators');
            INSERT dbo.tRole (sRole, RoleBehaviorId) VALUES (N'Asset administrators', 8);
            INSERT dbo.tRolePerson (liRolePersonPersonId, liRolePersonRoleId) SELECT {adminId}, iRoleId FROM dbo.tRole WHERE RoleBehaviorId IN (3, 8) OR bRoleEveryone = 1;
            INSERT dbo.tSlaRights (liSlaRightsSlaId, liSlaRightsRoleId, liHdSectionId, bSlaRightsDefault) SELECT 3, iRoleId, s, 1 FROM dbo.tRole CROSS JOIN (VALUES (2), (3)) v(s) WHERE bRoleEveryone = 1;
            INSERT dbo.tHdSectionRights (liHdSectionRightsHdSectionId, liHdSectionRightsRoleId, Solver, Manager, RequesterRoleId)
                SELECT s, iRoleId, N'1', N'1', (SELECT iRoleId FROM dbo.tRole WHERE bRoleEveryone = 1) FROM dbo.tRole CROSS JOIN (VALUES (2), (3)) v(s) WHERE RoleBehaviorId = 3 OR iRoleId = 1002;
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
