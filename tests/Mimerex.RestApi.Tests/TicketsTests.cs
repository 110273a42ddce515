/*
 * Calls the ticket and attachment controllers' actions directly, each resolved from the shared
 * program provider within a DI scope and acting as a given person, then checks the results against
 * rows in the database. Tests in this collection share one provider and database, so each test
 * makes its own persons and its own service through NewService, and reads the ticket it just made
 * back as the highest ticket id. Each ticket post is preceded by a tHdTicketCust row keyed to the
 * sequence's next ticket id. Refusals surface as ForbiddenException and unknown tickets as
 * NotFoundException, not as HTTP statuses.
 */
using Microsoft.AspNetCore.OData.Deltas;
using Microsoft.Extensions.DependencyInjection;
using Mimerex.RestApi.Controllers;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;
using Xunit;

namespace Mimerex.RestApi.Tests;

/// <summary>
/// The Tickets set's actions, taken from the program's provider, on a fresh database with one
/// service, its process and SLA.
/// </summary>
[Collection(ProgramProviderCollection.Name)]
public class TicketsTests(ProgramProvider program)
{
    [Fact]
    public async Task ATicketCreatedThroughTicketsIsListedAndGivenASolverThroughItsAction()
    {
        // Three fresh persons: the ticket's requester, a manager of the service who is later made
        // solver, and one with no part in the ticket.
        int requesterId = program.NewPerson("requester");
        int managerId = program.NewPerson("service manager");
        int outsiderId = program.NewPerson("outsider");
        int serviceId = NewService(requesterId);
        // Links the manager to the service before any ticket exists; the trailing SELECT 1, used
        // throughout, gives Scalar a value to return from a statement that otherwise yields none.
        program.Scalar("INSERT dbo.HdSectionManager (PersonId, HdSectionId) VALUES (@person, @service); SELECT 1", ("@person", managerId), ("@service", serviceId));
        // Every controller in this test is resolved within this one scope, which is disposed when
        // the test ends.
        using var scope = program.Services.CreateScope();

        // The row of custom values that the ticket's insert gets in the product's database (its code
        // only updates that row and reads tickets joined to it); the SQL Server stand-in runs no
        // triggers, so it is laid here for the ticket number to come.
        program.Scalar("INSERT dbo.tHdTicketCust (liHdTicketId) SELECT NextTicketId FROM dbo.TicketSequence; SELECT 1");
        // The requester files the ticket for themself. The result must be a CreatedODataResult
        // whose entity id matches the new row.
        var created = await program.Controller<TicketsController>(scope, requesterId, "Tickets")
            .Post(new CreateTicket { ServiceId = serviceId, Name = "Printer jammed", DescriptionHtml = "<p>Floor 2</p>", Requester = new UserBase { Id = requesterId } });
        // Tests of one collection run one after another, so the highest id is the ticket just
        // created.
        int ticketId = program.Scalar("SELECT MAX(iHdTicketId) FROM dbo.tHdTicket");
        Assert.Equal(ticketId, Assert.IsType<Microsoft.AspNetCore.OData.Results.CreatedODataResult<Ticket>>(created).Entity.Id);

        // The query string is handed to the controller so that the OData options built from it
        // filter the list down to this ticket.
        var list = program.Controller<TicketsController>(scope, requesterId, "Tickets", "?$filter=id eq " + ticketId);
        var page = await list.Get(program.Options<Ticket>(list), CancellationToken.None);
        Assert.Equal(ticketId, Assert.Single(page).Id);

        // A person with no part in the ticket may not hand it to a solver (403); its requester may,
        // to the service's manager; an unknown ticket is 404.
        var refused = Assert.Throws<ForbiddenException>(() => program.Controller<TicketsController>(scope, outsiderId, "Tickets")
            .Solver(ticketId, new ChangeSolver { SolverId = managerId }));
        Assert.Equal("Missing permissions to assign ticket", refused.Message);
        // The same call made as the requester succeeds, and the manager then shows as the ticket's
        // solver.
        program.Controller<TicketsController>(scope, requesterId, "Tickets").Solver(ticketId, new ChangeSolver { SolverId = managerId });
        Assert.Equal(managerId, program.Scalar("SELECT liHdTicketSolverPersonId FROM dbo.tHdTicket WHERE iHdTicketId = @id", ("@id", ticketId)));

        // An id 1000 above the new ticket is taken to be unused in this database.
        Assert.Throws<NotFoundException>(() => program.Controller<TicketsController>(scope, requesterId, "Tickets")
            .Solver(ticketId + 1000, new ChangeSolver { SolverId = managerId }));
    }

    [Fact]
    public async Task APatchOfTheNameLeavesTheTicketsInternalTarget()
    {
        int requesterId = program.NewPerson("requester 2");
        int serviceId = NewService(requesterId);
        using var scope = program.Services.CreateScope();

        program.Scalar("INSERT dbo.tHdTicketCust (liHdTicketId) SELECT NextTicketId FROM dbo.TicketSequence; SELECT 1");
        await program.Controller<TicketsController>(scope, requesterId, "Tickets")
            .Post(new CreateTicket { ServiceId = serviceId, Name = "Monitor flickers", DescriptionHtml = "<p>Desk 4</p>", Requester = new UserBase { Id = requesterId } });
        int ticketId = program.Scalar("SELECT MAX(iHdTicketId) FROM dbo.tHdTicket");
        // A fixed deadline, compared exactly after the patch; it and the internal target are
        // written straight to the row, not through the API.
        var deadline = new DateTime(2030, 1, 15, 8, 0, 0);
        program.Scalar("UPDATE dbo.tHdTicket SET InternalTarget = N'Order a cable', InternalTargetDeadline = @deadline WHERE iHdTicketId = @id; SELECT 1", ("@id", ticketId), ("@deadline", deadline));

        // The request names the ticket's name only.
        var change = new Delta<UpdateTicket>();
        // Only Name is set on the delta, so every other UpdateTicket property counts as not sent.
        change.TrySetPropertyValue(nameof(UpdateTicket.Name), "Monitor flickers at desk 4");
        await program.Controller<TicketsController>(scope, requesterId, "Tickets").Patch(ticketId, change);

        // One query checks the new name and both internal target columns together; a change to any
        // one of them makes the count 0.
        Assert.Equal(1, program.Scalar(@"SELECT COUNT(*) FROM dbo.tHdTicket WHERE iHdTicketId = @id AND sHdTicket = N'Monitor flickers at desk 4'
            AND InternalTarget = N'Order a cable' AND InternalTargetDeadline = @deadline", ("@id", ticketId), ("@deadline", deadline)));
    }

    /// <summary>
    /// A document attached to a step of a ticket's approval is read by the ticket's requester and
    /// refused to a person with no part in the ticket.
    /// </summary>
    [Fact]
    public async Task AnApprovalItemsAttachmentIsForbiddenToAPersonWhoMayNotReadItsTicket()
    {
        int requesterId = program.NewPerson("requester 3");
        int outsiderId = program.NewPerson("outsider 3");
        int serviceId = NewService(requesterId);
        using var scope = program.Services.CreateScope();

        program.Scalar("INSERT dbo.tHdTicketCust (liHdTicketId) SELECT NextTicketId FROM dbo.TicketSequence; SELECT 1");
        await program.Controller<TicketsController>(scope, requesterId, "Tickets")
            .Post(new CreateTicket { ServiceId = serviceId, Name = "New laptop", DescriptionHtml = "<p>For the new colleague</p>", Requester = new UserBase { Id = requesterId } });
        int ticketId = program.Scalar("SELECT MAX(iHdTicketId) FROM dbo.tHdTicket");
        // An approval started now on the ticket, then one approval item on it with result 1 and
        // zeros in its message and deputy columns.
        int approvalId = program.Scalar("INSERT dbo.tHdTicketApproval (liHdTicketApprovalHdTicketId, dHdTicketApprovalStarted) VALUES (@ticket, GETUTCDATE()); SELECT SCOPE_IDENTITY()", ("@ticket", ticketId));
        int itemId = program.Scalar(@"INSERT dbo.tHdTicketApprovalItem (liHdTicketApprovalItemHdTicketApprovalId, liHdTicketApprovalItemHdTicketApprovalItemResultId, MessageForApproverActId, DeputyApproverPersonId, Started)
            VALUES (@approval, 1, 0, 0, GETUTCDATE()); SELECT SCOPE_IDENTITY()", ("@approval", approvalId));
        // A small text document attached to the approval item, not to the ticket itself; its id is
        // what Attachments.Get receives.
        int documentId = program.Scalar("INSERT dbo.tDocument (HdTicketApprovalItemId, sDocument, sDocumentContentType, oDocument) VALUES (@item, N'quote.txt', N'text/plain', 0x51756F7465); SELECT SCOPE_IDENTITY()", ("@item", itemId));

        // The outsider is refused with ForbiddenException, while the requester gets 200 with the
        // document's details as an Attachment.
        await Assert.ThrowsAsync<ForbiddenException>(() => program.Controller<AttachmentsController>(scope, outsiderId, "Attachments").Get(documentId));
        var answer = Assert.IsType<Microsoft.AspNetCore.Mvc.OkObjectResult>(await program.Controller<AttachmentsController>(scope, requesterId, "Attachments").Get(documentId));
        Assert.Equal("quote.txt", Assert.IsType<Attachment>(answer.Value).Name);
    }

    /// <summary>
    /// Seeds what a ticket needs and returns the new service's id. The tColumn and guest-person
    /// inserts are guarded with IF NOT EXISTS because the tests share the database and each calls
    /// this method. The ticket type, its states, the service and the SLA are made anew on every
    /// call.
    /// </summary>
    private int NewService(int requesterId)
    {
        // The ticket's system columns whose changes the solver change logs.
        program.Scalar(@"IF NOT EXISTS (SELECT 1 FROM dbo.tColumn WHERE sTable = N'tHdTicket' AND sColumn = N'liHdTicketSolverPersonId')
            INSERT dbo.tColumn (sTable, sColumn) VALUES (N'tHdTicket', N'liHdTicketSolverPersonId'), (N'tHdTicket', N'SolverGroupRoleId'); SELECT 1");
        // The guest person every installation has (requesters are compared with it).
        program.Scalar(@"IF NOT EXISTS (SELECT 1 FROM dbo.tPerson WHERE bPersonGuest = 1)
            INSERT dbo.tPerson (sPerson, bPersonSystem, bHidden, bPersonGuest, bPersonAccountDisabled, bPersonShared, App, IsSample, iPersonLocaleId, PersonBehaviorId, dPersonCreated)
            VALUES (N'Guest', 0, 1, 1, 0, 0, 0, 0, 1033, 1, GETUTCDATE()); SELECT 1");
        // A new ticket type with two states: New (behaviour 1) and Assigned (behaviour 2).
        int typeId = program.Scalar("INSERT dbo.TicketType (TicketType) VALUES (N'Incident'); SELECT SCOPE_IDENTITY()");
        program.Scalar("INSERT dbo.TicketState (TicketTypeId, TicketStateBehaviorId, TicketState) VALUES (@type, 1, N'New'); INSERT dbo.TicketState (TicketTypeId, TicketStateBehaviorId, TicketState) VALUES (@type, 2, N'Assigned'); SELECT 1", ("@type", typeId));
        // The service id is the highest existing one plus one, since the insert below gives it
        // explicitly; on an empty table ISNULL turns the missing maximum into 0, giving 1.
        int serviceId = program.Scalar("SELECT ISNULL(MAX(iHdSectionId), 0) + 1 FROM dbo.tHdSection");
        program.Scalar("INSERT dbo.tHdSection (iHdSectionId, sHdSection, TicketTypeId, sHdSectionMessageTagPrefix, sHdSectionMessageTagSuffix) VALUES (@id, N'IT support', @type, N'[#', N']'); SELECT 1", ("@id", serviceId), ("@type", typeId));
        // Its row of custom values, as for the ticket below.
        program.Scalar("INSERT dbo.tHdSectionCust (liHdSectionId) VALUES (@id); SELECT 1", ("@id", serviceId));
        // An SLA with a 24 hour deadline and a 4 hour reaction time.
        int slaId = program.Scalar("INSERT dbo.tSla (sSla, nSlaDeadlineHours, nSlaReactionHours) VALUES (N'Standard', 24, 4); SELECT SCOPE_IDENTITY()");
        // Grants the requester that SLA on this service, marked as their default.
        program.Scalar("INSERT dbo.tSlaRights (liSlaRightsSlaId, liHdSectionId, liSlaRightsPersonId, bSlaRightsDefault) VALUES (@sla, @service, @person, 1); SELECT 1",
            ("@sla", slaId), ("@service", serviceId), ("@person", requesterId));
        return serviceId;
    }
}
