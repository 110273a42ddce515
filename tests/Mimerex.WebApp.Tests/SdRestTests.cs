using System.Text.RegularExpressions;
using Mimerex.WebApp.Controllers.SD;
using Mimerex.WebApp.Models;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// What the service desk's commands rest on beyond their handlers, on a registered site with sample
/// data: the diary's read marks, the solver flag the tickets list offers Merge by, the merge of linked
/// tickets, and the date arithmetic the workloads list reads through the SQL Server stand-in.
/// </summary>
public class SdRestTests
{
    static int SampleAct(ViewRendering site, string ticket) => Convert.ToInt32(site.Scalar(
        "SELECT a.iActId FROM dbo.tAct a JOIN dbo.tHdTicket t ON t.iHdTicketId = a.liActHdTicketId WHERE t.sHdTicket = @name", ("@name", ticket)));

    static int Ticket(ViewRendering site, string name) =>
        Convert.ToInt32(site.Scalar("SELECT iHdTicketId FROM dbo.tHdTicket WHERE sHdTicket = @name", ("@name", name)));

    [Fact]
    public async Task DiaryReadMark_FollowsMarkAsUnreadAndMarkAsReadOfTheEntry()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int actId = SampleAct(site, "Sample ticket name6");

        // the diary's Mark as unread, then Mark as read (Views/Diary/Index posts them so)
        site.Controller<TicketController>().ReadOrUnreadSingleEvent(actId, null, site.PersonId, 0);
        Assert.Contains("grid-ticket-unread", await DiaryRowClass(site, actId));
        site.Controller<TicketController>().ReadOrUnreadSingleEvent(actId, null, site.PersonId, 1);
        Assert.DoesNotContain("grid-ticket-unread", await DiaryRowClass(site, actId));
    }

    [Fact]
    public void SolverFlag_IsOneForEachTicketsOwnSolver()
    {
        using var site = FreshSiteRecordsTests.Registered();

        var flags = new List<object>();
        foreach (var ticketId in new[] { "Sample ticket name4", "Sample ticket name6" }.Select(name => Ticket(site, name)))
            flags.Add(site.Scalar(@"SELECT r.SolverTeam FROM dbo.tHdTicket t
                JOIN dbo.vHdTicketPersonRead r ON r.liHdTicketId = t.iHdTicketId AND r.liPersonId = t.liHdTicketSolverPersonId WHERE t.iHdTicketId = @id", ("@id", ticketId)));
        // an int, as the tickets list's tile reads TicketSolverOrSectionOperatorManagerSolver
        Assert.All(flags, flag => Assert.Equal(1, flag));
    }

    [Fact]
    public void Merge_OfTwoTicketsLinkedToTheSameTicketClosesTheMergedOne()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int target = Ticket(site, "Sample ticket name1"), source = Ticket(site, "Sample ticket name3");
        // both are linked to the same ticket, as the sample data links them
        Assert.Equal(1, site.Scalar(@"SELECT COUNT(DISTINCT a.EndHdTicketId) FROM dbo.TicketRelation a JOIN dbo.TicketRelation b ON b.EndHdTicketId = a.EndHdTicketId
            WHERE a.BeginHdTicketId = @target AND b.BeginHdTicketId = @source", ("@target", target), ("@source", source)));

        var merge = site.Controller<TicketsController>();
        merge.Merge(new TicketsMergeModel { SourceTicketIds = source.ToString(), MergeToTicketId = target });
        Assert.IsType<DateTime>(site.Scalar("SELECT ClosedDate FROM dbo.tHdTicket WHERE iHdTicketId = @id", ("@id", source)));
    }

    [Fact]
    public void DateArithmetic_CountsANumberAsDaysAndADifferenceOfDatesInDays()
    {
        using var site = new ViewRendering();

        // WorkLoadsGrid shows a stored (exclusive) end as dEnd-1
        Assert.Equal("2025-06-06", site.Scalar("SELECT CONVERT(varchar(10), CAST('2025-06-07' AS datetime) - 1, 120)"));
        Assert.Equal(1.5, site.Scalar("SELECT CAST(CAST('2025-06-07 12:00' AS datetime) - CAST('2025-06-06' AS datetime) AS float)"));
    }

    /// <summary>The class of the act's row in the diary (the diary page's grid, as its script asks it).</summary>
    static async Task<string> DiaryRowClass(ViewRendering site, int actId)
    {
        var rows = (string)(await GridPage.FirstSelectAsync(site, await site.RenderAsync<DiaryController>(c => c.Index())))["rowsHtml"]!;
        var row = Regex.Match(rows, $"<tr data-key=\"{actId}\"[^>]*?(?: class=\"(?<class>[^\"]*)\")?>");
        Assert.True(row.Success, "the diary lists the act");
        return row.Groups["class"].Value;
    }
}
