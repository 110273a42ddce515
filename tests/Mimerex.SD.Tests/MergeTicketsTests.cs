/*
 * Exercises ticket merging through the static Tickets facade. CreateTickets seeds one service with
 * a New and a Closed state, wires the library as the system person and returns three ticket ids.
 * Each test then links those tickets by relations or object nodes before it merges the second
 * ticket into the first. One test checks that acts, object links and relations move to the
 * destination and that the source ends up closed. The other two check that a relation of a
 * non-cyclic type that would loop back is refused by default and dropped when the caller passes
 * true.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.SD.Model;
using Xunit;
using Ticket = Mimerex.API.SD.Ticket;
using Tickets = Mimerex.API.SD.Tickets;

namespace Mimerex.SD.Tests;

/// <summary>
/// Tickets merged through the static facade Mimerex.API.SD.Tickets as the web app's merge job calls
/// it, on a fresh database wired as the programs wire it.
/// </summary>
// The static LibraryLifecycle provider is shared, so these tests run one after another.
[Collection("LibraryLifecycle")]
public class MergeTicketsTests() : SdDatabase("sdmerge")
{
    /// <summary>
    /// Set only by CreateTickets, so each test must call that method before it reads the field.
    /// xUnit builds a new instance for every test, so no value carries over between tests.
    /// </summary>
    int closedStateId;


    /// <summary>One service with a New and a Closed state; returns three tickets created through the facade.</summary>
    int[] CreateTickets()
    {
        // This person is the requester of all three tickets. The default SLA right given below
        // lets Create pick an SLA even though none is passed in.
        int requesterId = Scalar(@"INSERT dbo.tPerson (sPerson, sPersonEmail, bPersonSystem, bHidden, bPersonGuest, bPersonAccountDisabled, bPersonShared, App, IsSample, iPersonLocaleId, PersonBehaviorId, dPersonCreated)
            VALUES (N'Jana Nova', N'jana@example.test', 0, 0, 0, 0, 0, 0, 0, 1033, 1, GETUTCDATE()); SELECT SCOPE_IDENTITY()");
        int typeId = Scalar("INSERT dbo.TicketType (TicketType) VALUES (N'Incident'); SELECT SCOPE_IDENTITY()");
        Scalar($"INSERT dbo.TicketState (TicketTypeId, TicketStateBehaviorId, TicketState) VALUES ({typeId}, 1, N'New'); SELECT SCOPE_IDENTITY()");
        // The merged source is expected to end in this state, as the assert on ended.TicketStateId
        // shows, so its id is kept in the field.
        closedStateId = Scalar($"INSERT dbo.TicketState (TicketTypeId, TicketStateBehaviorId, TicketState) VALUES ({typeId}, 11, N'Closed'); SELECT SCOPE_IDENTITY()");
        Scalar($"INSERT dbo.tHdSection (iHdSectionId, sHdSection, TicketTypeId, sHdSectionMessageTagPrefix, sHdSectionMessageTagSuffix) VALUES (7, N'IT support', {typeId}, N'[#', N']'); SELECT 7");
        int slaId = Scalar("INSERT dbo.tSla (sSla, nSlaDeadlineHours, nSlaReactionHours) VALUES (N'Standard', 24, 4); SELECT SCOPE_IDENTITY()");
        Scalar($"INSERT dbo.tSlaRights (liSlaRightsSlaId, liHdSectionId, liSlaRightsPersonId, bSlaRightsDefault) VALUES ({slaId}, 7, {requesterId}, 1); SELECT 1");
        // Read from the fresh database rather than inserted. If there were several rows, Scalar
        // would take the first.
        int systemId = Scalar("SELECT iPersonId FROM dbo.tPerson WHERE bPersonSystem = 1");
        // Closing logs the state change through tColumn, as a product database holds it.
        Scalar("INSERT dbo.tColumn (sTable, sColumn, sTitle) VALUES (N'tHdTicket', N'TicketStateId', N'State'); SELECT SCOPE_IDENTITY()");

        // Must come before Ticket.Create, because the static facade works through the provider and
        // context that Wire sets up.
        Wire(systemId);

        // ToArray forces the three creates to run here, after Wire and in subject order, so
        // ids[0], ids[1] and ids[2] match "Printer jammed", "Printer still jammed" and "Toner
        // empty".
        return new[] { "Printer jammed", "Printer still jammed", "Toner empty" }.Select(subject => Ticket.Create(new NewTicketModel
        {
            Ticket = new tHdTicket { liHdTicketHdSectionId = 7, liHdTicketUserPersonId = requesterId, sHdTicket = subject },
            Description = new HtmlTextModel($"<p>{subject}.</p>"),
            LoadRequesterData = true,
            SendNotification = false,
            AssignSolver = false,
            IgnoreRights = true,
            IgnoreRequiredColumns = true
        }).iHdTicketId).ToArray();
    }

    [Fact]
    public void MergeMovesActsObjectsAndRelationsToTheDestinationAndClosesTheSource()
    {
        var ids = CreateTickets();
        // The first ticket receives the merge, the second is merged away, and the third stays only
        // as a relation target.
        int destination = ids[0], source = ids[1], other = ids[2];
        // A plain "related" relation (Cyclic = 1) from the source to a third ticket, and object links:
        // node 501 only on the source, node 502 on both.
        int relatedTypeId = Scalar("INSERT dbo.TicketRelationType (BeginName, EndName, Cyclic, Directional) VALUES (N'Related', N'Related', 1, 0); SELECT SCOPE_IDENTITY()");
        Scalar($"INSERT dbo.TicketRelation (BeginHdTicketId, EndHdTicketId, TicketRelationTypeId, Created) VALUES ({source}, {other}, {relatedTypeId}, GETUTCDATE()); SELECT 1");
        Scalar($"INSERT dbo.TicketNode (TicketId, NodeId, Created) VALUES ({source}, 501, GETUTCDATE()), ({source}, 502, GETUTCDATE()), ({destination}, 502, GETUTCDATE()); SELECT 1");
        // Counted before the merge so it can be compared with the destination's count afterwards.
        int sourceActs = Scalar($"SELECT COUNT(*) FROM dbo.tAct WHERE liActHdTicketId = {source}");

        // False here: a relation of a Cyclic = 1 type raises no loop, so the merge below may keep
        // all relations.
        Assert.False(Tickets.CheckCyclicRelationsBeforeMergingTicket(new List<int> { source }, destination));
        // The false argument keeps relations that would close a loop. The second test shows that
        // Merge then throws instead of going ahead.
        Tickets.Merge(new List<int> { source }, destination, false);

        Assert.True(sourceActs > 0);
        // At least one more than the source had, because the destination keeps its own first act.
        // For example, with 1 source act and 1 destination act the count must reach 2; using >=
        // allows for any further acts.
        Assert.True(Scalar($"SELECT COUNT(*) FROM dbo.tAct WHERE liActHdTicketId = {destination}") >= sourceActs + 1);
        // Two, not three: node 501 moves over, and node 502, already on the destination, is
        // counted once. Removed IS NULL counts only active links.
        Assert.Equal(2, Scalar($"SELECT COUNT(*) FROM dbo.TicketNode WHERE TicketId = {destination} AND Removed IS NULL"));
        // None of the source's links stays active; this count does not show whether they were
        // moved or marked removed.
        Assert.Equal(0, Scalar($"SELECT COUNT(*) FROM dbo.TicketNode WHERE TicketId = {source} AND Removed IS NULL"));
        // The source-to-other relation now starts at the destination.
        Assert.Equal(1, Scalar($"SELECT COUNT(*) FROM dbo.TicketRelation WHERE BeginHdTicketId = {destination} AND EndHdTicketId = {other}"));
        // Read back through the facade to check that the merge both set the Closed state and
        // stamped a closed date.
        var ended = Ticket.GetById(source);
        Assert.Equal(closedStateId, ended.TicketStateId);
        Assert.NotNull(ended.ClosedDate);
    }

    [Fact]
    public void MergeWhoseRelationsWouldFormACycleIsRefusedUnlessRelationsAreRemoved()
    {
        var ids = CreateTickets();
        int destination = ids[0], source = ids[1], other = ids[2];
        // A dependency type (Cyclic = 0): source -> other -> destination becomes a loop once the
        // source is the destination.
        int dependsTypeId = Scalar("INSERT dbo.TicketRelationType (BeginName, EndName, Cyclic, Directional) VALUES (N'Blocks', N'Blocked by', 0, 1); SELECT SCOPE_IDENTITY()");
        // These two rows make the chain source -> other -> destination of one non-cyclic type.
        Scalar($"INSERT dbo.TicketRelation (BeginHdTicketId, EndHdTicketId, TicketRelationTypeId, Created) VALUES ({source}, {other}, {dependsTypeId}, GETUTCDATE()), ({other}, {destination}, {dependsTypeId}, GETUTCDATE()); SELECT 1");

        // True here, the reverse of the first test, because the merge would turn the chain into
        // destination -> other -> destination.
        Assert.True(Tickets.CheckCyclicRelationsBeforeMergingTicket(new List<int> { source }, destination));
        // With false the merge is refused with a ValidationException, and the next line confirms
        // the source was not closed.
        Assert.Throws<ValidationException>(() => Tickets.Merge(new List<int> { source }, destination, false));
        Assert.Null(Ticket.GetById(source).ClosedDate);

        // The same merge with true goes ahead by dropping the relation that closes the loop.
        Tickets.Merge(new List<int> { source }, destination, true);

        Assert.NotNull(Ticket.GetById(source).ClosedDate);
        // The source-to-other relation was not carried over to the destination, since that would
        // close the loop.
        Assert.Equal(0, Scalar($"SELECT COUNT(*) FROM dbo.TicketRelation WHERE BeginHdTicketId = {destination} AND EndHdTicketId = {other}"));
        // The other-to-destination relation was not part of the source, so it stays.
        Assert.Equal(1, Scalar($"SELECT COUNT(*) FROM dbo.TicketRelation WHERE BeginHdTicketId = {other} AND EndHdTicketId = {destination}"));
    }

    [Fact]
    public void RemovingTheRelationThatClosesACycleKeepsTheSourcesOtherRelations()
    {
        var ids = CreateTickets();
        int destination = ids[0], source = ids[1], other = ids[2];
        // source -> other -> destination closes a loop once the source is the destination; a second
        // dependency type from the source to the same ticket closes none.
        int dependsTypeId = Scalar("INSERT dbo.TicketRelationType (BeginName, EndName, Cyclic, Directional) VALUES (N'Blocks', N'Blocked by', 0, 1); SELECT SCOPE_IDENTITY()");
        int followsTypeId = Scalar("INSERT dbo.TicketRelationType (BeginName, EndName, Cyclic, Directional) VALUES (N'Precedes', N'Follows', 0, 1); SELECT SCOPE_IDENTITY()");
        Scalar($"INSERT dbo.TicketRelation (BeginHdTicketId, EndHdTicketId, TicketRelationTypeId, Created) VALUES ({source}, {other}, {dependsTypeId}, GETUTCDATE()), ({other}, {destination}, {dependsTypeId}, GETUTCDATE()), ({source}, {other}, {followsTypeId}, GETUTCDATE()); SELECT 1");

        // Removing relations is allowed from the start; the test only looks at which relations
        // survive.
        Tickets.Merge(new List<int> { source }, destination, true);

        // The Blocks relation, which would loop back through other to the destination, is dropped.
        Assert.Equal(0, Scalar($"SELECT COUNT(*) FROM dbo.TicketRelation WHERE BeginHdTicketId = {destination} AND EndHdTicketId = {other} AND TicketRelationTypeId = {dependsTypeId}"));
        // The Precedes relation between the same two tickets is carried over. As this test shows,
        // loops are judged per relation type, and no Precedes path leads back to the destination.
        Assert.Equal(1, Scalar($"SELECT COUNT(*) FROM dbo.TicketRelation WHERE BeginHdTicketId = {destination} AND EndHdTicketId = {other} AND TicketRelationTypeId = {followsTypeId}"));
    }

}
