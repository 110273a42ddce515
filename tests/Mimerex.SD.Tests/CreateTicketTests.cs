using Microsoft.Extensions.DependencyInjection;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Setting;
using Xunit;

namespace Mimerex.SD.Tests;

/// <summary>
/// A ticket created through ICreateTicketService as the programs wire it (AddMimerexApi, the
/// provider handed to LibraryLifecycle), on a fresh database with one service, its workflow and SLA.
/// </summary>
// The static LibraryLifecycle provider is shared, so these tests run one after another.
[Collection("LibraryLifecycle")]
public class CreateTicketTests() : SdDatabase("sd")
{


    [Fact]
    public void CreateStoresTheTicketWithDefaultSlaRequesterDataAndFirstAct()
    {
        int requesterId = Scalar(@"INSERT dbo.tPerson (sPerson, sPersonEmail, sPersonPhone, bPersonSystem, bHidden, bPersonGuest, bPersonAccountDisabled, bPersonShared, App, IsSample, iPersonLocaleId, PersonBehaviorId, dPersonCreated)
            VALUES (N'Jana Nova', N'jana@example.test', N'555-0100', 0, 0, 0, 0, 0, 0, 0, 1033, 1, GETUTCDATE()); SELECT SCOPE_IDENTITY()");
        int typeId = Scalar("INSERT dbo.TicketType (TicketType) VALUES (N'Incident'); SELECT SCOPE_IDENTITY()");
        int newStateId = Scalar($"INSERT dbo.TicketState (TicketTypeId, TicketStateBehaviorId, TicketState) VALUES ({typeId}, 1, N'New'); SELECT SCOPE_IDENTITY()");
        Scalar($"INSERT dbo.tHdSection (iHdSectionId, sHdSection, TicketTypeId, sHdSectionMessageTagPrefix, sHdSectionMessageTagSuffix) VALUES (7, N'IT support', {typeId}, N'[#', N']'); SELECT 7");
        int otherSlaId = Scalar("INSERT dbo.tSla (sSla, nSlaDeadlineHours, nSlaReactionHours) VALUES (N'Low', 40, 8); SELECT SCOPE_IDENTITY()");
        int defaultSlaId = Scalar("INSERT dbo.tSla (sSla, nSlaDeadlineHours, nSlaReactionHours) VALUES (N'Standard', 24, 4); SELECT SCOPE_IDENTITY()");
        Scalar($@"INSERT dbo.tSlaRights (liSlaRightsSlaId, liHdSectionId, liSlaRightsPersonId, bSlaRightsDefault) VALUES
            ({otherSlaId}, 7, {requesterId}, 0), ({defaultSlaId}, 7, {requesterId}, 1); SELECT 1");

        // As the mail service does, the work runs as the system person.
        Wire(Scalar("SELECT iPersonId FROM dbo.tPerson WHERE bPersonSystem = 1"));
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

        // SLA 0 takes the requester's default SLA in the service; the requester is also the
        // requested-for person, and the contact data comes from the person record.
        Assert.Equal(defaultSlaId, created.liHdTicketSlaId);
        Assert.Equal(requesterId, created.RequestedForPersonId);
        Assert.Equal(newStateId, created.TicketStateId);
        Assert.Equal(1, Scalar($"SELECT COUNT(*) FROM dbo.tHdTicket WHERE iHdTicketId = {created.iHdTicketId} AND sHdTicketUserEmail = N'jana@example.test' AND sHdTicket = N'Printer jammed' AND liHdTicketSlaId = {defaultSlaId}"));
        Assert.Equal($"[#{created.iHdTicketId}]", created.sHdTicketMessageTag);
        Assert.NotNull(created.liHdTicketStartingActId);
        Assert.Equal(1, Scalar($"SELECT COUNT(*) FROM dbo.tAct WHERE iActId = {created.liHdTicketStartingActId} AND liActHdTicketId = {created.iHdTicketId} AND sAct = N'Printer jammed'"));
    }

}
