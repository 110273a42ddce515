/*
 * Tests service desk tasks one at a time on a database built through SQL and through the product's
 * ticket and approval services. Each test seeds the data its task needs, runs the task once
 * through the service host and checks the rows that changed. Desk sets up the section, ticket
 * type, state, requester and SLA right the tests share, and failure messages carry what the
 * service logged.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.SD;
using Mimerex.Service.Tasks;
using Xunit;

namespace Mimerex.Service.Tests;

/// <summary>
/// The service desk's licensed tasks, each resolved from the service's provider and its action
/// called as the planner would once the module is activated, on a fresh database.
/// </summary>
public class ServiceDeskTaskTests() : ServiceDatabase("servicetasks")
{
    /// <summary>
    /// A section value of zero means Desk has not yet run for this instance; Desk fills both
    /// fields.
    /// </summary>
    int section;
    int requester;

    void Desk()
    {
        // The guard lets Desk be called more than once without inserting the section a second
        // time.
        if (section != 0) return;
        requester = Person("Jana Nova", "jana@example.test");
        int typeId = Scalar("INSERT dbo.TicketType (TicketType) VALUES (N'Request'); SELECT SCOPE_IDENTITY()");
        Execute("INSERT dbo.TicketState (TicketTypeId, TicketStateBehaviorId, TicketState, CustomMessageForApproverTemplate) VALUES (@typeId, 1, N'New', N'Please approve.')", new { typeId });
        section = 7;
        Execute("INSERT dbo.tHdSection (iHdSectionId, sHdSection, TicketTypeId, sHdSectionMessageTagPrefix, sHdSectionMessageTagSuffix) VALUES (7, N'Purchases', @typeId, N'[#', N']')", new { typeId });
        int slaId = Scalar("INSERT dbo.tSla (sSla, nSlaDeadlineHours, nSlaReactionHours) VALUES (N'Standard', 24, 4); SELECT SCOPE_IDENTITY()");
        Execute("INSERT dbo.tSlaRights (liSlaRightsSlaId, liHdSectionId, liSlaRightsPersonId, bSlaRightsDefault) VALUES (@slaId, 7, @requester, 1)", new { slaId, requester });
    }

    [Fact]
    public async Task ApprovalExpirationTask_ExpiresAnApprovalPastItsDeadline()
    {
        Desk();
        int approver = Person("Petr Dvorak", "petr@example.test");
        int ticket = Ticket(section, requester, "New laptop");
        // The approval item is entered on the tenant's flow and its id is kept. Its expiration is
        // then moved an hour into the past so the task finds it overdue.
        int item = InTenant(_ => Approval.EnterByPerson(ticket, approver, 24, null, new HtmlTextModel("<p>Within budget.</p>"), null));
        Execute("UPDATE dbo.tHdTicketApprovalItem SET dExpiration = DATEADD(hour, -1, GETUTCDATE()) WHERE iHdTicketApprovalItemId = @item", new { item });

        await Run<ApprovalExpirationTask>();

        // ApprovalResult.Expired
        Assert.Equal(4, Scalar("SELECT liHdTicketApprovalItemHdTicketApprovalItemResultId FROM dbo.tHdTicketApprovalItem WHERE iHdTicketApprovalItemId = @item", new { item }));
        // Besides setting the result, the task fills the item's date.
        Assert.NotNull(Value("SELECT dHdTicketApprovalItem FROM dbo.tHdTicketApprovalItem WHERE iHdTicketApprovalItemId = @item", new { item }));
    }

    [Fact]
    public async Task UserCounterTask_CountsTheServicesSolversAndRequesters()
    {
        Desk();
        int solver = Person("Pavel Resitel", "pavel@example.test");
        // One solver in a section that forces solver licenses gives the count of 1 expected below.
        Execute("INSERT dbo.HdSectionSolver (HdSectionId, PersonId) VALUES (@section, @solver)", new { section, solver });
        Execute("UPDATE dbo.tHdSection SET ForceUseSolverLicense = 1 WHERE iHdSectionId = @section", new { section });

        await Run<UserCounterTask>();

        // The recount is a background job of the tenant's job server.
        Assert.True(ServiceHost.RunJobsUntil(connectionString, () => Scalar("SELECT COUNT(*) FROM dbo.tProperty WHERE sProperty = N'ServiceDesk.SolverCount' AND iPropertyValue = 1") == 1, TimeSpan.FromSeconds(30)), Logged);
    }

    [Fact]
    public async Task PeriodicAlertTask_QueuesTheMailOfADueAlert()
    {
        // SMTP set (SendEmailMethodTypeId 3); a daily alert started an hour ago, never sent.
        Execute("DELETE dbo.tSmtp; INSERT dbo.tSmtp (sSmtpAddress, nSmtpPort, bSmtpSsl, SendEmailMethodTypeId) VALUES (N'127.0.0.1', N'25', 0, 3)");
        // The alert's query returns one row whose From, To, Cc, Bcc, Subject and Text columns feed
        // the mail, and the extra Ticket column's value is looked for in the HTML body.
        int alert = Scalar(@"INSERT dbo.PeriodicAlert (Name, SqlQuery, StartDate, IsEnabled, PeriodicAlertPeriodId, AttachCSV)
            VALUES (N'Open tickets', @query, DATEADD(hour, -1, GETUTCDATE()), 1, 1, 0); SELECT SCOPE_IDENTITY()",
            new { query = "SELECT N'desk@example.test' [From], N'boss@example.test' [To], NULL Cc, NULL Bcc, N'Open tickets' Subject, N'Tickets still open:' Text, N'Printer' Ticket" });

        await Run<PeriodicAlertTask>();

        // On failure, the alert's stored ErrorMessage is appended to the logged output.
        Assert.True(Value("SELECT LastSent FROM dbo.PeriodicAlert WHERE id = @alert", new { alert }) != null, Logged + Value("SELECT ErrorMessage FROM dbo.PeriodicAlert"));
        var mail = new Rebex.Mail.MailMessage();
        // The queued mail is stored as EML bytes and loaded back to read its subject, recipient
        // and body.
        mail.Load((byte[])Value("SELECT EmlMail FROM dbo.MailMessage")!);
        Assert.Equal("Open tickets", mail.Subject);
        Assert.Equal("boss@example.test", mail.To[0].Address);
        Assert.Contains("Printer", mail.BodyHtml);
    }

    [Fact]
    public async Task TicketPlanningTask_CreatesTheTicketOfADueTemplate()
    {
        Desk();
        // A daily planned template for the requester, started at midnight, nothing created yet.
        int template = Scalar(@"INSERT dbo.TicketTemplate (HdSectionId, UserId, Name, Planning, Daily, DailyEveryXDays, StartDate, TicketCreatedCount)
            VALUES (@section, @requester, N'Backup check', 1, 1, 1, CAST(CAST(GETUTCDATE() AS date) AS datetime), 0); SELECT SCOPE_IDENTITY()", new { section, requester });

        await Run<TicketPlanningTask>();

        // Counting by both section and requester shows the ticket was made for the template's
        // section and user.
        int ticket = Scalar("SELECT COUNT(*) FROM dbo.tHdTicket WHERE liHdTicketHdSectionId = @section AND liHdTicketUserPersonId = @requester", new { section, requester });
        Assert.True(ticket == 1, Logged);
        Assert.Equal(1, Scalar("SELECT TicketCreatedCount FROM dbo.TicketTemplate WHERE id = @template", new { template }));
        // A NextDate later than now shows the daily schedule moved on after the ticket was made.
        Assert.True(Convert.ToDateTime(Value("SELECT NextDate FROM dbo.TicketTemplate WHERE id = @template", new { template })) > DateTime.UtcNow, Logged);

        // The next one, due a day after the first was made, follows it (relation type 20, Precedes).
        int first = Scalar("SELECT iHdTicketId FROM dbo.tHdTicket WHERE liHdTicketHdSectionId = @section", new { section });
        // Moving both dates back one day makes the next daily occurrence due now while the first
        // ticket still exists.
        Execute("UPDATE dbo.TicketTemplate SET StartDate = DATEADD(day, -1, StartDate), LastTicketCreationDate = DATEADD(day, -1, LastTicketCreationDate) WHERE id = @template", new { template });

        await Run<TicketPlanningTask>();

        Assert.True(Scalar("SELECT COUNT(*) FROM dbo.tHdTicket WHERE liHdTicketHdSectionId = @section", new { section }) == 2, Logged);
        // The relation begins at the first ticket, so the second planned ticket is linked after
        // it.
        Assert.Equal(first, Scalar("SELECT BeginHdTicketId FROM dbo.TicketRelation WHERE TicketRelationTypeId = 20"));
    }

    [Fact]
    public async Task NextActionPrecomputeTask_StoresTheHoursToATicketsNextDeadline()
    {
        Desk();
        int ticket = Ticket(section, requester, "Broken keyboard");
        // Its next action due eight hours after it came in (the creation date the ticket service stored); the
        // service without opening hours counts every hour.
        Execute(@"UPDATE dbo.tHdTicket SET NextActionDeadline = DATEADD(hour, 8, dHdTicket), SumOfAllOpeningHoursIntervalsToCurrentTarget = NULL WHERE iHdTicketId = @ticket", new { ticket });

        await Run<NextActionPrecomputeTask>();

        // Value returns null when the column stays NULL, so the pattern also fails if the task
        // wrote nothing.
        Assert.True(Value("SELECT SumOfAllOpeningHoursIntervalsToCurrentTarget FROM dbo.tHdTicket WHERE iHdTicketId = @ticket", new { ticket }) is { } hours && Convert.ToDouble(hours) == 8.0, Logged);
    }
}
