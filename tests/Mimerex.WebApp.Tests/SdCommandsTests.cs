/*
 * The tests call the actions that the service desk's scripts post to, passing selections as the
 * scripts send them, and then read the database. Ticket finds a sample ticket by name, and Unread
 * reads the site person's read mark as the tickets list does. A refused call shows up as an
 * invalid ModelState, or as an exception for the act deletion. Each refusal is also checked in the
 * database to confirm nothing was written. A fresh controller is taken after a refused call so
 * that its model errors do not carry into the next call.
 */
using Mimerex.WebApp.Controllers.SD;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.WorkLoads;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// The actions that the service desk's command handlers post to (wwwroot/js/tickets.js, the
/// workloads page), called as the handlers call them, on a registered site with sample data.
/// </summary>
public class SdCommandsTests
{
    /// <summary>
    /// The name is passed as a parameter, so quotes in a ticket name cannot break the query.
    /// </summary>
    static int Ticket(ViewRendering site, string name) =>
        Convert.ToInt32(site.Scalar("SELECT iHdTicketId FROM dbo.tHdTicket WHERE sHdTicket = @name", ("@name", name)));

    // as the tickets list reads it (TicketsGrid's TicketDisplayed: ~ISNULL(EventsNotDisplayed, 1), 0 for an unread ticket)
    static bool Unread(ViewRendering site, int ticketId) => Convert.ToInt32(site.Scalar(
        "SELECT CAST(~ISNULL(EventsNotDisplayed, 1) AS int) FROM dbo.PersonTicketDisplay WHERE PersonId = @person AND TicketId = @ticket", ("@person", site.PersonId), ("@ticket", ticketId))) == 0;

    [Fact]
    public void MarkAsReadThenUnread_StoresTheSelectedTicketsReadMarks()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int first = Ticket(site, "Sample ticket name5"), second = Ticket(site, "Sample ticket name6");

        // The selection is sent as ids joined by commas, e.g. "12,13".
        site.Controller<TicketsController>().MarkAsRead($"{first},{second}");
        Assert.False(Unread(site, first));
        Assert.False(Unread(site, second));

        site.Controller<TicketsController>().MarkAsUnread($"{first},{second}");
        Assert.True(Unread(site, first));
        Assert.True(Unread(site, second));
    }

    [Fact]
    public void Merge_RefusesATicketIntoItselfAndClosesTheMergedOne()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int target = Ticket(site, "Sample ticket name3"), source = Ticket(site, "Sample ticket name8");

        var itself = site.Controller<TicketsController>();
        // A ticket merged into itself must add a model error and leave the ticket open, so its
        // ClosedDate stays DBNull.
        itself.Merge(new TicketsMergeModel { SourceTicketIds = target.ToString(), MergeToTicketId = target });
        Assert.False(itself.ModelState.IsValid);
        Assert.IsType<DBNull>(site.Scalar("SELECT ClosedDate FROM dbo.tHdTicket WHERE iHdTicketId = @id", ("@id", target)));

        // A new controller, so the error of the refused merge is not counted here.
        var merge = site.Controller<TicketsController>();
        merge.Merge(new TicketsMergeModel { SourceTicketIds = source.ToString(), MergeToTicketId = target });
        Assert.True(merge.ModelState.IsValid);
        // The merged source ticket is closed; only the target stays open.
        Assert.IsType<DateTime>(site.Scalar("SELECT ClosedDate FROM dbo.tHdTicket WHERE iHdTicketId = @id", ("@id", source)));
    }

    [Fact]
    public void DeleteAct_RemovesTheAuthorsOwnActAndRefusesAnothersAct()
    {
        // A plain site with one ticket made for this test, so no sample acts interfere.
        using var site = new ViewRendering();
        int ticketId = TicketViewsTests.MakeTicket(site);
        int Act(string subject)
        {
            site.Controller<ActController>().New(new ActNewModel { liActHdTicketId = ticketId, Subject = subject, Text = "<p>Sent here by mistake.</p>", Attachments = new AttachmentsModel() });
            // The act is found by its subject anywhere in sAct, so the two subjects must not
            // contain each other.
            return Convert.ToInt32(site.Scalar("SELECT iActId FROM dbo.tAct WHERE liActHdTicketId = @id AND sAct LIKE @subject", ("@id", ticketId), ("@subject", "%" + subject + "%")));
        }
        int own = Act("Wrong ticket"), others = Act("Colleague's note");
        // Clearing the author makes this act another person's.
        site.Scalar("UPDATE dbo.tAct SET liActFromPersonId = NULL WHERE iActId = @id; SELECT 0", ("@id", others));
        // the person then solves the ticket (a requester may not remove an act)
        site.Scalar("UPDATE dbo.tHdTicket SET liHdTicketSolverPersonId = @person WHERE iHdTicketId = @id; SELECT 0", ("@person", site.PersonId), ("@id", ticketId));

        site.Controller<ActController>().Delete(own);
        // Deleting another's act throws instead of setting a model error.
        Assert.Throws<Mimerex.WebApp.Models.Exceptions.UnauthorizedActOperationException>(() => site.Controller<ActController>().Delete(others));

        // Deletion only stamps dActRemoved, so the row stays readable; the refused act keeps
        // DBNull.
        Assert.IsType<DateTime>(site.Scalar("SELECT dActRemoved FROM dbo.tAct WHERE iActId = @id", ("@id", own)));
        Assert.IsType<DBNull>(site.Scalar("SELECT dActRemoved FROM dbo.tAct WHERE iActId = @id", ("@id", others)));
    }

    [Fact]
    public void WorkloadForm_RefusesNoHoursAndSavesThePostedDates()
    {
        using var site = FreshSiteRecordsTests.Registered();
        // as Views/WorkLoads/_Edit posts it: each day as its RFC date, no end
        EditWorkLoadModel Form(int? hours) => new()
        {
            liPersonId = site.PersonId,
            iWorkHoursPerDay = hours,
            StartingDay = new CustomDateTimeModel { UseRfcDateTime = true, RfcLocalDate = "2026-01-05" },
            EndingDay = new CustomDateTimeModel { UseRfcDateTime = true, RfcLocalDate = "" },
        };

        var noHours = site.Controller<WorkLoadsController>();
        // Without hours the model is invalid and no workload row is written for the person.
        noHours.Edit(Form(null));
        Assert.False(noHours.ModelState.IsValid);
        Assert.Equal(0, site.Scalar("SELECT COUNT(*) FROM dbo.tWorkLoad WHERE liPersonId = @person", ("@person", site.PersonId)));

        // With 6 hours and an empty end the stored row has no dEnd, which is how it is found.
        site.Controller<WorkLoadsController>().Edit(Form(6));
        Assert.Equal(6, site.Scalar("SELECT iWorkHoursPerDay FROM dbo.tWorkLoad WHERE liPersonId = @person AND dEnd IS NULL", ("@person", site.PersonId)));
    }

    [Fact]
    public void WorkloadForm_RefusesARangeAroundAnExistingOne()
    {
        using var site = FreshSiteRecordsTests.Registered();
        // as Views/WorkLoads/_Edit posts it: each day as its RFC date
        EditWorkLoadModel Form(string start, string end) => new()
        {
            liPersonId = site.PersonId,
            iWorkHoursPerDay = 6,
            StartingDay = new CustomDateTimeModel { UseRfcDateTime = true, RfcLocalDate = start },
            EndingDay = new CustomDateTimeModel { UseRfcDateTime = true, RfcLocalDate = end },
        };
        // An existing range for the person, which the next range encloses.
        site.Controller<WorkLoadsController>().Edit(Form("2026-02-10", "2026-02-20"));

        var around = site.Controller<WorkLoadsController>();
        // A range around the stored one is refused, so the count stays at one row.
        around.Edit(Form("2026-02-01", "2026-02-28"));

        Assert.False(around.ModelState.IsValid);
        Assert.Equal(1, site.Scalar("SELECT COUNT(*) FROM dbo.tWorkLoad WHERE liPersonId = @person", ("@person", site.PersonId)));
    }

    [Fact]
    public void RemoveThenRestore_MovesTheSelectedTicketsToTheBinAndBack()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int first = Ticket(site, "Sample ticket name6"), second = Ticket(site, "Sample ticket name7");
        object Removed(int ticketId) => site.Scalar("SELECT dHdTicketRemoved FROM dbo.tHdTicket WHERE iHdTicketId = @id", ("@id", ticketId));

        // Removal stamps dHdTicketRemoved on each selected ticket; restoring clears it back to
        // DBNull.
        site.Controller<TicketsController>().Remove($"{first},{second}");
        Assert.IsType<DateTime>(Removed(first));
        Assert.IsType<DateTime>(Removed(second));

        site.Controller<TicketsController>().RestoreRemoved($"{first},{second}");
        Assert.IsType<DBNull>(Removed(first));
        Assert.IsType<DBNull>(Removed(second));
    }
}
