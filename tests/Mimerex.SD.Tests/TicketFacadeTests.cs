/*
 * Drives the static Ticket and TicketTask facades, and one internal repository, against a seeded
 * database. ChangeState must move a new ticket to another state, record one TicketChange row for
 * the state column, and refuse a move to the state the ticket is already in. Renaming a task must
 * leave its stored due date unchanged in a service whose default time zone is not UTC.
 * GetRecentIncidents, reached by reflection through the library's own DI wiring, must return the
 * similar incident. Each test seeds rows with Scalar, calls Wire as the system person, and only
 * then uses the facades.
 */
using Microsoft.Extensions.DependencyInjection;
using Mimerex.API.AI.Model;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;
using Mimerex.API.Setting;
using Xunit;
using Ticket = Mimerex.API.SD.Ticket;
using TicketTask = Mimerex.API.SD.TicketTask;

namespace Mimerex.SD.Tests;

/// <summary>
/// The static service-desk facade (Mimerex.API.SD.Ticket, as the REST API and the web app call it)
/// on a fresh database, wired as the programs wire it: AddMimerexApi and the provider handed to
/// LibraryLifecycle.
/// </summary>
// The static LibraryLifecycle provider is shared, so these tests run one after another.
[Collection("LibraryLifecycle")]
public class TicketFacadeTests() : SdDatabase("sdfacade")
{


    [Fact]
    public void ChangeStateMovesTheTicketToTheNewStateAndLogsTheChange()
    {
        int requesterId = Scalar(@"INSERT dbo.tPerson (sPerson, sPersonEmail, bPersonSystem, bHidden, bPersonGuest, bPersonAccountDisabled, bPersonShared, App, IsSample, iPersonLocaleId, PersonBehaviorId, dPersonCreated)
            VALUES (N'Jana Nova', N'jana@example.test', 0, 0, 0, 0, 0, 0, 0, 1033, 1, GETUTCDATE()); SELECT SCOPE_IDENTITY()");
        int typeId = Scalar("INSERT dbo.TicketType (TicketType) VALUES (N'Incident'); SELECT SCOPE_IDENTITY()");
        int newStateId = Scalar($"INSERT dbo.TicketState (TicketTypeId, TicketStateBehaviorId, TicketState) VALUES ({typeId}, 1, N'New'); SELECT SCOPE_IDENTITY()");
        // A second state of the same type gives ChangeState a target other than New.
        int workStateId = Scalar($"INSERT dbo.TicketState (TicketTypeId, TicketStateBehaviorId, TicketState) VALUES ({typeId}, 2, N'In progress'); SELECT SCOPE_IDENTITY()");
        Scalar($"INSERT dbo.tHdSection (iHdSectionId, sHdSection, TicketTypeId, sHdSectionMessageTagPrefix, sHdSectionMessageTagSuffix) VALUES (7, N'IT support', {typeId}, N'[#', N']'); SELECT 7");
        int slaId = Scalar("INSERT dbo.tSla (sSla, nSlaDeadlineHours, nSlaReactionHours) VALUES (N'Standard', 24, 4); SELECT SCOPE_IDENTITY()");
        Scalar($"INSERT dbo.tSlaRights (liSlaRightsSlaId, liHdSectionId, liSlaRightsPersonId, bSlaRightsDefault) VALUES ({slaId}, 7, {requesterId}, 1); SELECT 1");
        int systemId = Scalar("SELECT iPersonId FROM dbo.tPerson WHERE bPersonSystem = 1");
        // The change history names its column through tColumn, as a product database holds it.
        int stateColumnId = Scalar("INSERT dbo.tColumn (sTable, sColumn, sTitle) VALUES (N'tHdTicket', N'TicketStateId', N'State'); SELECT SCOPE_IDENTITY()");

        // The system person is both the wired current person and, below, the person passed to
        // ChangeState.
        Wire(systemId);

        var created = Ticket.Create(new NewTicketModel
        {
            Ticket = new tHdTicket { liHdTicketHdSectionId = 7, liHdTicketUserPersonId = requesterId, sHdTicket = "Printer jammed" },
            Description = new HtmlTextModel("<p>The printer on floor 2 is jammed.</p>"),
            LoadRequesterData = true,
            SendNotification = false,
            AssignSolver = false,
            IgnoreRights = true,
            IgnoreRequiredColumns = true
        });
        // Confirms the starting state first, so the move below really changes something.
        Assert.Equal(newStateId, Ticket.GetById(created.iHdTicketId).TicketStateId);

        // Rights and required-column checks are skipped, so the move depends only on the target
        // state.
        bool changed = Ticket.ChangeState(created.iHdTicketId, workStateId, systemId, new ChangeTicketStateSettingsModel { IgnoreRights = true, IgnoreRequiredColumns = true });

        Assert.True(changed);
        Assert.Equal(workStateId, Ticket.GetById(created.iHdTicketId).TicketStateId);
        // Exactly one change row points to the column registered above, so the move is logged
        // once.
        Assert.Equal(1, Scalar($"SELECT COUNT(*) FROM dbo.TicketChange WHERE TicketId = {created.iHdTicketId} AND ColumnId = {stateColumnId}"));
        // A second move to the state the ticket is already in is refused.
        Assert.False(Ticket.ChangeState(created.iHdTicketId, workStateId, systemId, new ChangeTicketStateSettingsModel { IgnoreRights = true }));
    }

    [Fact]
    public async Task RenamingATaskKeepsItsStoredDueDate()
    {
        int typeId = Scalar("INSERT dbo.TicketType (TicketType) VALUES (N'Incident'); SELECT SCOPE_IDENTITY()");
        // The service's default time zone is nine hours off UTC, so any zone conversion in the
        // update would show in the stored value.
        Scalar($"INSERT dbo.tHdSection (iHdSectionId, sHdSection, TicketTypeId, DefaultTimeZone) VALUES (7, N'IT support', {typeId}, N'Asia/Tokyo'); SELECT 7");
        // The ticket and task are inserted directly with raw SQL; the test never creates them
        // through Create.
        Scalar("INSERT dbo.tHdTicket (iHdTicketId, sHdTicket, liHdTicketHdSectionId) VALUES (500, N'Printer jammed', 7); SELECT 500");
        int taskId = Scalar("INSERT dbo.TicketTask (TicketId, Title, DueDate) VALUES (500, N'Order toner', '2025-03-10T08:00:00'); SELECT SCOPE_IDENTITY()");
        Wire(Scalar("SELECT iPersonId FROM dbo.tPerson WHERE bPersonSystem = 1"));

        var task = await TicketTask.GetByIdAsync(taskId);
        // The null-forgiving operator is there because GetByIdAsync returns a nullable task, and
        // the seeded id must exist.
        task!.Title = "Order black toner";
        await TicketTask.UpdateAsync(task);

        // A difference of 0 minutes means the stored value is untouched; a shift by Tokyo's offset
        // would give 540 or -540.
        Assert.Equal(0, Scalar($"SELECT DATEDIFF(MINUTE, '2025-03-10T08:00:00', DueDate) FROM dbo.TicketTask WHERE id = {taskId}"));
    }

    [Fact]
    public async Task SearchFoundIncidentOfTheLastHoursComesBackAsARecentIncident()
    {
        // The type carries a TicketTypeNodeHealthImpactId, and both tickets below belong to its
        // service.
        int typeId = Scalar("INSERT dbo.TicketType (TicketType, TicketTypeNodeHealthImpactId) VALUES (N'Incident', 2); SELECT SCOPE_IDENTITY()");
        Scalar($"INSERT dbo.tHdSection (iHdSectionId, sHdSection, TicketTypeId) VALUES (7, N'IT support', {typeId}); SELECT 7");
        Scalar("INSERT dbo.tHdTicket (iHdTicketId, sHdTicket, liHdTicketHdSectionId, dHdTicket) VALUES (500, N'Mail is down', 7, '2025-03-10 08:00:00'); SELECT 500");
        // Ticket 501 was created an hour before ticket 500; it is the hit the search reports.
        Scalar("INSERT dbo.tHdTicket (iHdTicketId, sHdTicket, liHdTicketHdSectionId, dHdTicket) VALUES (501, N'Outlook cannot connect', 7, '2025-03-10 07:00:00'); SELECT 501");
        Wire(Scalar("SELECT iPersonId FROM dbo.tPerson WHERE bPersonSystem = 1"));

        // The repository is internal: it is taken from the library's own wiring by its contract's name.
        var contract = typeof(LibraryLifecycle).Assembly.GetType("Mimerex.API.AI.Repository.Interfaces.ISimilarEntityRepository", true)!;
        // The scope comes from the provider that Wire installed, so the repository uses this
        // test's database.
        using var scope = LibraryLifecycle.ServiceProvider.CreateScope();
        // A single search hit for ticket 501's description, with similarity 95 and an empty
        // vector.
        var found = new List<AzureAISearchResult> { new() { Document = new AzureAISearchEntity { EntityId = 501, ModelId = 1, EntityType = AzureAISearchEntityType.TicketDescription, Vector = [] }, Similarity = 95 } };
        // The four-parameter overload is picked by name and parameter count. It gets the hits, 500
        // (the first ticket's id), 1033 (the locale used for people elsewhere) and no
        // cancellation, and its result is cast to the task type it returns.
        var recent = (Task<List<TicketTile>>)contract.GetMethods().Single(m => m.Name == "GetRecentIncidents" && m.GetParameters().Length == 4)
            .Invoke(scope.ServiceProvider.GetRequiredService(contract), [found, 500, 1033, CancellationToken.None])!;

        // Exactly one tile comes back and it is 501, so ticket 500 is not among the results.
        Assert.Equal(501, Assert.Single(await recent).Id);
    }

}
