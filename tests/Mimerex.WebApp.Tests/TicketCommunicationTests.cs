using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Controllers.SD;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Detail;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// A ticket's communication log (the communication tab) as its script works on it: an unread entry
/// until "Unread messages" posts Ticket/ReadAllEvents, and an entry's link to its own page, whose
/// Reply opens the reply to it; behind the licence check through ViewRendering.
/// </summary>
public class TicketCommunicationTests
{
    static Task<string> Log(ViewRendering site, int ticketId) =>
        site.RenderAsync<TicketController>(c => c.GetDetailContent(ticketId, "communication", DetailTabMode.Communication, false));

    [Fact]
    public async Task UnreadEntry_IsMarkedInTheLogUntilReadAllEventsStoresTheTicketRead()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int ticketId = Convert.ToInt32(site.Scalar("SELECT iHdTicketId FROM dbo.tHdTicket WHERE sHdTicket = N'Sample ticket name2'"));
        int actId = Convert.ToInt32(site.Scalar("SELECT liHdTicketStartingActId FROM dbo.tHdTicket WHERE iHdTicketId = @id", ("@id", ticketId)));
        // the requester's entry, which the administrator has not read (the diary's Mark as unread)
        site.Controller<TicketController>().ReadOrUnreadSingleEvent(actId, null, site.PersonId, 0);

        // displaying the ticket leaves the entry unread: the log marks it for "Unread messages"
        Assert.Matches($"<div class=\"media-body event-not-displayed\">\\s*<div class=\"row ticket-act-detail\" data-actid=\"{actId}\"", await Log(site, ticketId));

        var read = (JsonResult)site.Controller<TicketController>().ReadAllEvents(ticketId, site.PersonId, 1);
        Assert.Equal(true, read.Value);
        Assert.DoesNotContain("media-body event-not-displayed", await Log(site, ticketId));
    }

    [Fact]
    public void ApprovalStepEntry_MarkedUnread_LosesItsReadMarks()
    {
        using var site = new ViewRendering();
        int ticketId = TicketViewsTests.MakeTicket(site);
        int approvalId = Convert.ToInt32(site.Scalar("INSERT dbo.tHdTicketApproval (liHdTicketApprovalHdTicketId, dHdTicketApprovalStarted) OUTPUT INSERTED.iHdTicketApprovalId VALUES (@ticket, GETUTCDATE())", ("@ticket", ticketId)));
        int stepId = Convert.ToInt32(site.Scalar("INSERT dbo.tHdTicketApprovalItem (liHdTicketApprovalItemHdTicketApprovalId, liHdTicketApprovalItemPersonId, Started) OUTPUT INSERTED.iHdTicketApprovalItemId VALUES (@approval, @person, GETUTCDATE())", ("@approval", approvalId), ("@person", site.PersonId)));
        // the log's entry of the approval step: the diary posts its act and its step
        int actId = Convert.ToInt32(site.Scalar("UPDATE dbo.tAct SET liActHdTicketApprovalItemId = @step OUTPUT INSERTED.iActId WHERE iActId = (SELECT liHdTicketStartingActId FROM dbo.tHdTicket WHERE iHdTicketId = @ticket)", ("@step", stepId), ("@ticket", ticketId)));
        site.Controller<TicketController>().ReadOrUnreadSingleEvent(actId, stepId, site.PersonId, 1);

        site.Controller<TicketController>().ReadOrUnreadSingleEvent(actId, stepId, site.PersonId, 0);

        Assert.Equal(0, Convert.ToInt32(site.Scalar("SELECT COUNT(*) FROM dbo.PersonEventDisplay WHERE PersonId = @person", ("@person", site.PersonId))));
    }

    [Fact]
    public async Task EntryLink_OpensItsPage_WhoseReplyOpensTheReplyToTheEntry()
    {
        using var site = new ViewRendering();
        int ticketId = TicketViewsTests.MakeTicket(site);
        site.Controller<ActController>().New(new ActNewModel { liActHdTicketId = ticketId, Subject = "Toner ordered", Text = "<p>Arrives on Monday.</p>", Attachments = new AttachmentsModel() });
        int actId = Convert.ToInt32(site.Scalar("SELECT iActId FROM dbo.tAct WHERE liActHdTicketId = @id AND sAct LIKE N'Toner ordered%'", ("@id", ticketId)));

        Assert.Contains($"<a id=\"actSubject{actId}\" href=\"/Act/Index/{actId}\"", await Log(site, ticketId));
        var page = await site.RenderAsync<ActController>(c => c.Index(actId, null, null, false, false));
        // the page's Reply command, as CommandGroupService names the entry and the sending mode
        var reply = Regex.Match(page, "href=\"/Act/New\\?actId=([0-9]+)&amp;kindId=Email&amp;sendingMode=(Reply\\w+)");
        Assert.Equal(actId.ToString(), reply.Groups[1].Value);

        var mode = Enum.Parse<ActNewModel.SendingModes>(reply.Groups[2].Value);
        var form = await site.RenderAsync<ActController>(c => c.New(actId: actId, sendingMode: mode));
        Assert.Contains("RE: Toner ordered", form);
        Assert.Contains($"name=\"liActHdTicketId\" type=\"hidden\" value=\"{ticketId}\"", form);
    }
}
