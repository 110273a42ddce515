using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Mimerex.API.Common.Model;
using Mimerex.API.Context;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Setting;
using Mimerex.Context;
using Mimerex.Context.Provider;
using Mimerex.Tests.Shared;
using Xunit;

namespace Mimerex.SD.Tests;

/// <summary>
/// Approval entered on a ticket created as in CreateTicketTests, through the static Approval
/// entry point (ActionInvoker over the provider handed to LibraryLifecycle).
/// </summary>
public class EnterApprovalTests
{
    readonly string connectionString = TestSqlServer.NewDatabase("sd");

    int Scalar(string sql)
    {
        using var connection = new SqlConnection(connectionString);
        connection.Open();
        using var command = new SqlCommand(sql, connection);
        return Convert.ToInt32(command.ExecuteScalar());
    }

    [Fact]
    public void EnterByPersonOpensOneItemForTheApproverThatExpiresAfterTheHoursGiven()
    {
        int requesterId = Scalar(@"INSERT dbo.tPerson (sPerson, sPersonEmail, sPersonPhone, bPersonSystem, bHidden, bPersonGuest, bPersonAccountDisabled, bPersonShared, App, IsSample, iPersonLocaleId, PersonBehaviorId, dPersonCreated)
            VALUES (N'Jana Nova', N'jana@example.test', N'555-0100', 0, 0, 0, 0, 0, 0, 0, 1033, 1, GETUTCDATE()); SELECT SCOPE_IDENTITY()");
        int typeId = Scalar("INSERT dbo.TicketType (TicketType) VALUES (N'Incident'); SELECT SCOPE_IDENTITY()");
        // The state carries the message template for approvers that entering approval fills in.
        Scalar($"INSERT dbo.TicketState (TicketTypeId, TicketStateBehaviorId, TicketState, CustomMessageForApproverTemplate) VALUES ({typeId}, 1, N'New', N'<p>Approval requested.</p>'); SELECT SCOPE_IDENTITY()");
        Scalar($"INSERT dbo.tHdSection (iHdSectionId, sHdSection, TicketTypeId, sHdSectionMessageTagPrefix, sHdSectionMessageTagSuffix) VALUES (7, N'IT support', {typeId}, N'[#', N']'); SELECT 7");
        int defaultSlaId = Scalar("INSERT dbo.tSla (sSla, nSlaDeadlineHours, nSlaReactionHours) VALUES (N'Standard', 24, 4); SELECT SCOPE_IDENTITY()");
        Scalar($@"INSERT dbo.tSlaRights (liSlaRightsSlaId, liHdSectionId, liSlaRightsPersonId, bSlaRightsDefault) VALUES ({defaultSlaId}, 7, {requesterId}, 1); SELECT 1");

        MimerexContext.DbContextProvider = new AsyncDbContextProvider(() => connectionString);
        // As the mail service does, the work runs as the system person.
        ProviderSetting.ApplicationContextProvider = new ServiceContext(Scalar("SELECT iPersonId FROM dbo.tPerson WHERE bPersonSystem = 1"), connectionString);
        var services = new ServiceCollection();
        services.AddMimerexApi();
        LibraryLifecycle.ServiceProvider = services.BuildServiceProvider();
        LibraryLifecycle.Init();
        using var scope = LibraryLifecycle.ServiceProvider.CreateScope();

        var created = scope.ServiceProvider.GetRequiredService<ICreateTicketService>().Create(new NewTicketModel
        {
            Ticket = new tHdTicket { liHdTicketHdSectionId = 7, liHdTicketUserPersonId = requesterId, sHdTicket = "  Printer jammed  " },
            Description = new HtmlTextModel("<p>The printer on floor 2 is jammed.</p>"),
            LoadRequesterData = true,
            SendNotification = false,
            AssignSolver = false,
            IgnoreRights = true,
            IgnoreRequiredColumns = true
        });

        // Entering approval by one person writes the approval, points the ticket to it and opens
        // one item for the approver that expires after the hours given.
        Scalar("INSERT dbo.tString (iStringId, mString) VALUES (66, N'Message for approver'); SELECT 66");
        var begin = new DateTime(2026, 3, 2, 8, 0, 0, DateTimeKind.Utc);
        int itemId = Mimerex.API.SD.Approval.EnterByPerson(created.iHdTicketId, requesterId, 24, null, new HtmlTextModel("<p>Please approve.</p>"), begin);
        int approvalId = Scalar($"SELECT ApprovalId FROM dbo.tHdTicket WHERE iHdTicketId = {created.iHdTicketId}");
        Assert.Equal(1, Scalar($"SELECT COUNT(*) FROM dbo.tHdTicketApproval WHERE iHdTicketApprovalId = {approvalId} AND liHdTicketApprovalHdTicketId = {created.iHdTicketId} AND liHdTicketApprovalApprovalSchemaId IS NULL"));
        Assert.Equal(1, Scalar($"SELECT COUNT(*) FROM dbo.tHdTicketApprovalItem WHERE iHdTicketApprovalItemId = {itemId} AND liHdTicketApprovalItemHdTicketApprovalId = {approvalId} AND liHdTicketApprovalItemPersonId = {requesterId} AND liHdTicketApprovalItemHdTicketApprovalItemResultId = 1 AND dExpiration = '2026-03-03T08:00:00'"));
    }

    sealed class ServiceContext(int personId, string connectionString) : IApplicationContextProvider
    {
        public int GetCurrentPersonId() => personId;
        public string GetApplicationName() => "Mimerex.SD.Tests";
        public string GetUserIPAddress() => string.Empty;
        public string GetUserComputerName() => Environment.MachineName;
        public string GetDatabaseName() => new SqlConnectionStringBuilder(connectionString).InitialCatalog;
        public string GetOrganization() => string.Empty;
        public string GetConnectionString() => connectionString;
    }
}
