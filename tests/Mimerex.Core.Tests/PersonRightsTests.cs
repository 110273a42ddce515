/*
 * Tests section rights by writing persons, roles, a section, its rights and a service level
 * straight into the database with SQL. The section rights cache is then rebuilt with its stored
 * procedure, and the static PersonRights entry points are asked. Every id comes back from its own
 * insert batch through Scalar. Each test builds its scope with WiringTests.NewScope only after the
 * data is in place, wired to the fixture's database set in the constructor.
 */
using Microsoft.Data.SqlClient;
using Mimerex.API.Common;
using Mimerex.Context;
using Mimerex.Context.Provider;
using Xunit;

namespace Mimerex.Core.Tests;

/// <summary>
/// Rights read from the roles stored in the database, through PersonRights as the programs call it.
/// </summary>
[Collection("LibraryLifecycle")]
public class PersonRightsTests : IClassFixture<SqlServerFixture>
{
    readonly SqlServerFixture server;

    public PersonRightsTests(SqlServerFixture server)
    {
        this.server = server;
        MimerexContext.DbContextProvider = new AsyncDbContextProvider(() => server.ConnectionString);
    }

    /// <summary>
    /// Runs one batch on a new connection and converts the first column of the first row to int.
    /// Batches end with SELECT SCOPE_IDENTITY(), which is a decimal, or with a literal id, so
    /// Convert.ToInt32 is used rather than a cast.
    /// </summary>
    int Scalar(string sql)
    {
        using var connection = new SqlConnection(server.ConnectionString);
        connection.Open();
        using var command = new SqlCommand(sql, connection);
        return Convert.ToInt32(command.ExecuteScalar());
    }

    [Fact]
    public void RequesterIsRefusedTheSolversSectionRights()
    {
        // A section whose solvers are one group and whose requesters (by service level) another;
        // the section rights cache is rebuilt from tHdSectionRights as the product does.
        int sectionId = Scalar("INSERT dbo.tHdSection (iHdSectionId, sHdSection) VALUES (901, N'Rights test'); SELECT 901");
        int solverId = Scalar("INSERT dbo.tPerson (sPerson, dPersonCreated) VALUES (N'Solver', GETUTCDATE()); SELECT SCOPE_IDENTITY()");
        int requesterId = Scalar("INSERT dbo.tPerson (sPerson, dPersonCreated) VALUES (N'Requester', GETUTCDATE()); SELECT SCOPE_IDENTITY()");
        int solversRoleId = Scalar("INSERT dbo.tRole (sRole, RoleBehaviorId) VALUES (N'Solvers', 1); SELECT SCOPE_IDENTITY()");
        int requestersRoleId = Scalar("INSERT dbo.tRole (sRole, RoleBehaviorId) VALUES (N'Requesters', 1); SELECT SCOPE_IDENTITY()");
        int slaId = Scalar("INSERT dbo.tSla (sSla) VALUES (N'Standard'); SELECT SCOPE_IDENTITY()");
        // The solver role gets Solver rights on the section. The requester role reaches the
        // section only through the service level's rights row. The cache procedure runs last, so
        // it sees every row inserted above.
        server.Execute($@"
            INSERT dbo.tRolePerson (liRolePersonPersonId, liRolePersonRoleId) VALUES ({solverId}, {solversRoleId}), ({requesterId}, {requestersRoleId});
            INSERT dbo.tHdSectionRights (liHdSectionRightsHdSectionId, liHdSectionRightsRoleId, Solver) VALUES ({sectionId}, {solversRoleId}, N'1');
            INSERT dbo.tSlaRights (liSlaRightsSlaId, liSlaRightsRoleId, liHdSectionId, bSlaRightsDefault) VALUES ({slaId}, {requestersRoleId}, {sectionId}, 1);
            EXEC dbo.spUpdateHdSectionRightsCache;");

        using var scope = WiringTests.NewScope();
        // The three section roles OR'd into one flag value, so one HaveTicketRole call asks about
        // all of them.
        const PersonRights.TicketRoles technician = PersonRights.TicketRoles.SectionSolver | PersonRights.TicketRoles.SectionOperator | PersonRights.TicketRoles.SectionManager;

        Assert.True(PersonRights.IsSectionRoleMember(requesterId, sectionId, PersonRights.SectionRoles.Requester));
        // Being a requester of the section must not count as any of the technician roles.
        Assert.False(PersonRights.HaveTicketRole(requesterId, null, sectionId, technician));
        Assert.False(PersonRights.IsAnySectionSolverTeamMember(requesterId));

        Assert.True(PersonRights.HaveTicketRole(solverId, null, sectionId, technician));
        Assert.True(PersonRights.IsAnySectionSolverTeamMember(solverId));
        // Nobody holds a global role through section rights.
        Assert.False(PersonRights.HaveGlobalRole(solverId, PersonRights.GlobalRoles.Administrator | PersonRights.GlobalRoles.SectionAdmin));
    }

    [Fact]
    public void SolverAndIrregularOperatorReadTheirRequestersOnly()
    {
        // A section's solvers, its requesters (by service level), and an irregular operator for a
        // requester group; an outsider belongs to none of them.
        int sectionId = Scalar("INSERT dbo.tHdSection (iHdSectionId, sHdSection) VALUES (902, N'Read person test'); SELECT 902");
        // Names and the explicit section id 902 differ from the other test's, because both tests
        // of the class share one fixture database.
        int solverId = Scalar("INSERT dbo.tPerson (sPerson, dPersonCreated) VALUES (N'Solver 2', GETUTCDATE()); SELECT SCOPE_IDENTITY()");
        int requesterId = Scalar("INSERT dbo.tPerson (sPerson, dPersonCreated) VALUES (N'Requester 2', GETUTCDATE()); SELECT SCOPE_IDENTITY()");
        int operatorId = Scalar("INSERT dbo.tPerson (sPerson, dPersonCreated) VALUES (N'Irregular operator', GETUTCDATE()); SELECT SCOPE_IDENTITY()");
        int outsiderId = Scalar("INSERT dbo.tPerson (sPerson, dPersonCreated) VALUES (N'Outsider', GETUTCDATE()); SELECT SCOPE_IDENTITY()");
        int solversRoleId = Scalar("INSERT dbo.tRole (sRole, RoleBehaviorId) VALUES (N'Solvers 2', 1); SELECT SCOPE_IDENTITY()");
        int requestersRoleId = Scalar("INSERT dbo.tRole (sRole, RoleBehaviorId) VALUES (N'Requesters 2', 1); SELECT SCOPE_IDENTITY()");
        int operatorsRoleId = Scalar("INSERT dbo.tRole (sRole, RoleBehaviorId) VALUES (N'Irregular operators', 1); SELECT SCOPE_IDENTITY()");
        int slaId = Scalar("INSERT dbo.tSla (sSla) VALUES (N'Standard 2'); SELECT SCOPE_IDENTITY()");
        // The operator role gets TicketReporter on the section, with RequesterRoleId set to the
        // requester role, which ties the operator to that requester group. The outsider has no
        // role row at all.
        server.Execute($@"
            INSERT dbo.tRolePerson (liRolePersonPersonId, liRolePersonRoleId) VALUES ({solverId}, {solversRoleId}), ({requesterId}, {requestersRoleId}), ({operatorId}, {operatorsRoleId});
            INSERT dbo.tHdSectionRights (liHdSectionRightsHdSectionId, liHdSectionRightsRoleId, Solver) VALUES ({sectionId}, {solversRoleId}, 1);
            INSERT dbo.tHdSectionRights (liHdSectionRightsHdSectionId, liHdSectionRightsRoleId, TicketReporter, RequesterRoleId) VALUES ({sectionId}, {operatorsRoleId}, 1, {requestersRoleId});
            INSERT dbo.tSlaRights (liSlaRightsSlaId, liSlaRightsRoleId, liHdSectionId, bSlaRightsDefault) VALUES ({slaId}, {requestersRoleId}, {sectionId}, 1);
            EXEC dbo.spUpdateHdSectionRightsCache;");

        using var scope = WiringTests.NewScope();

        // The solver reaches the requester through the section, and the operator through its
        // requester group. The outsider lies outside the operator's group.
        Assert.True(PersonRights.CanReadPerson(solverId, requesterId));
        Assert.True(PersonRights.CanReadPerson(operatorId, requesterId));
        Assert.False(PersonRights.CanReadPerson(operatorId, outsiderId));
    }
}
