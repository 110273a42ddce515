/*
 * Checks that entering one approver on a freshly created ticket stores three things: an approval
 * that the ticket points to, an approval item for that approver with an expiration, and a message
 * act for approvers in which the template placeholder names the approver. The seed rows go in
 * through Scalar and Person. Wire builds the shared provider, ICreateTicketService creates the
 * ticket, and then the static Approval facade is called, which relies on that same wiring. Every
 * result is read back with raw SQL through Scalar and Text, not through the library.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Setting;
using Xunit;

namespace Mimerex.SD.Tests;

/// <summary>
/// A ticket entering an approval step with one approver through the static Approval facade (as 004's Hd
/// calls it), on a fresh database: the approval and its item are stored and the state's message for
/// approvers is filled in, its list of current approvers included.
/// </summary>
[Collection("LibraryLifecycle")]
public class EnterApprovalTests() : SdDatabase("approval")
{


    /// <summary>
    /// Works like the base class's Scalar but returns the first column of the first row as a
    /// string. When no row comes back, ExecuteScalar gives null, and a SQL NULL or a non-string
    /// value also becomes null through the as cast.
    /// </summary>
    string Text(string sql)
    {
        using var connection = new SqlConnection(connectionString);
        connection.Open();
        using var command = new SqlCommand(sql, connection);
        return command.ExecuteScalar() as string;
    }

    /// <summary>
    /// Inserts a visible, non-system person with locale 1033 and returns the new id. Scalar
    /// converts the decimal from SCOPE_IDENTITY() to an int.
    /// </summary>
    int Person(string name, string email) => Scalar($@"INSERT dbo.tPerson (sPerson, sPersonEmail, bPersonSystem, bHidden, bPersonGuest, bPersonAccountDisabled, bPersonShared, App, IsSample, iPersonLocaleId, PersonBehaviorId, dPersonCreated)
            VALUES (N'{name}', N'{email}', 0, 0, 0, 0, 0, 0, 0, 1033, 1, GETUTCDATE()); SELECT SCOPE_IDENTITY()");

    [Fact]
    public void EnterByPersonStoresTheApprovalAndNamesTheApproverInTheMessage()
    {
        // The requester gets the default SLA right on service 7 further down; the approver is a
        // separate person with no rights at all.
        int requesterId = Person("Jana Nova", "jana@example.test");
        int approverId = Person("Petr Dvorak", "petr@example.test");
        int typeId = Scalar("INSERT dbo.TicketType (TicketType) VALUES (N'Request'); SELECT SCOPE_IDENTITY()");
        Scalar($"INSERT dbo.TicketState (TicketTypeId, TicketStateBehaviorId, TicketState, CustomMessageForApproverTemplate) VALUES ({typeId}, 1, N'New', N'Please approve. Approvers: [$ApprovalStepCurrentApprovers$]'); SELECT SCOPE_IDENTITY()");
        Scalar($"INSERT dbo.tHdSection (iHdSectionId, sHdSection, TicketTypeId, sHdSectionMessageTagPrefix, sHdSectionMessageTagSuffix) VALUES (7, N'Purchases', {typeId}, N'[#', N']'); SELECT 7");
        int slaId = Scalar("INSERT dbo.tSla (sSla, nSlaDeadlineHours, nSlaReactionHours) VALUES (N'Standard', 24, 4); SELECT SCOPE_IDENTITY()");
        Scalar($"INSERT dbo.tSlaRights (liSlaRightsSlaId, liHdSectionId, liSlaRightsPersonId, bSlaRightsDefault) VALUES ({slaId}, 7, {requesterId}, 1); SELECT 1");

        // The system person already exists in the fresh database and is not inserted here; it acts
        // as the current person for both the create and the approval.
        int systemId = Scalar("SELECT iPersonId FROM dbo.tPerson WHERE bPersonSystem = 1");
        Wire(systemId);
        int ticketId;
        using (var scope = LibraryLifecycle.ServiceProvider.CreateScope())
            ticketId = scope.ServiceProvider.GetRequiredService<ICreateTicketService>().Create(new NewTicketModel
            {
                Ticket = new tHdTicket { liHdTicketHdSectionId = 7, liHdTicketUserPersonId = requesterId, sHdTicket = "New laptop" },
                Description = new HtmlTextModel("<p>Please buy me a laptop.</p>"),
                LoadRequesterData = true,
                SendNotification = false,
                AssignSolver = false,
                IgnoreRights = true,
                IgnoreRequiredColumns = true
            }).iHdTicketId;

        // The returned value is the new approval item's id, which the queries below use to find
        // the item and its message act.
        int itemId = Approval.EnterByPerson(ticketId, approverId, 24, null, new HtmlTextModel("<p>Within budget.</p>"), null);

        // The ticket row links to its approval through ApprovalId, so the next asserts can tie
        // both the item and the approval back to this ticket.
        int approvalId = Scalar($"SELECT ApprovalId FROM dbo.tHdTicket WHERE iHdTicketId = {ticketId}");
        Assert.Equal(1, Scalar($@"SELECT COUNT(*) FROM dbo.tHdTicketApprovalItem WHERE iHdTicketApprovalItemId = {itemId}
            AND liHdTicketApprovalItemHdTicketApprovalId = {approvalId} AND liHdTicketApprovalItemPersonId = {approverId} AND dExpiration IS NOT NULL"));
        // The approval counts as started by the wired current person, the system person, because
        // no other starter is passed in.
        Assert.Equal(systemId, Scalar($"SELECT liHdTicketApprovalStartedPersonId FROM dbo.tHdTicketApproval WHERE iHdTicketApprovalId = {approvalId} AND liHdTicketApprovalHdTicketId = {ticketId}"));
        // The approvers come from the FOR XML PATH list (escaped as XML text) without its trailing "; ".
        var message = Text($"SELECT a.ActHtml FROM dbo.tAct a JOIN dbo.tHdTicketApprovalItem i ON i.MessageForApproverActId = a.iActId WHERE i.iHdTicketApprovalItemId = {itemId}");
        // The placeholder is replaced by a span that holds the approver as "name <email>", with
        // the angle brackets stored escaped.
        Assert.Contains("Please approve. Approvers: <span id=\"MimerexApprovalStepCurrentApprovers\">Petr Dvorak &lt;petr@example.test&gt;</span>", message);
    }
}
