using System.Text;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.WebApp.Controllers.SD;
using Mimerex.WebApp.Models;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// The screens of the tickets list's own actions (TicketsController), rendered behind the licence
/// check through ViewRendering on a fresh database holding one service (its type, states and SLA)
/// and tickets of the signed-in person made through the product's own ICreateTicketService: the
/// solver's dashboard, the bulk edit form and making tickets of received mails.
/// </summary>
public class TicketsDashboardAndBulkViewsTests
{
    [Fact]
    public async Task Dashboard_CountsTheSolversTicketPastItsDeadline()
    {
        using var site = new ViewRendering();
        int late = TicketViewsTests.MakeTicket(site, "Printer jammed");
        TicketViewsTests.MakeTicket(site, "Scanner offline");
        // the first ticket is the person's to solve, and its deadline has passed
        site.Scalar("UPDATE dbo.tHdTicket SET liHdTicketSolverPersonId = @person, NextActionDeadline = DATEADD(HOUR, -2, GETUTCDATE()) WHERE iHdTicketId = @id",
            ("@person", site.PersonId), ("@id", late));

        var html = await site.RenderAsync<TicketsController>(c => c.Dashboard());

        Assert.Matches("data-category=\"exceeded\">\\s*<[^>]+>1<", html);
        Assert.Matches("data-category=\"today\">\\s*<[^>]+>0<", html);
        Assert.Matches("<td>Standard</td>\\s*<td>IT support</td>\\s*<td>1</td>", html);
    }

    [Fact]
    public async Task BulkEdit_ShowsTheTicketsAndPostingItChangesEach()
    {
        using var site = new ViewRendering();
        int first = TicketViewsTests.MakeTicket(site, "Printer jammed");
        int second = TicketViewsTests.MakeTicket(site, "Scanner offline");
        // the tickets are the person's to solve, so they may edit them
        site.Scalar("UPDATE dbo.tHdTicket SET liHdTicketSolverPersonId = @person WHERE iHdTicketId IN (@a, @b)", ("@person", site.PersonId), ("@a", first), ("@b", second));
        string ids = $"{first},{second}";

        var form = await site.RenderAsync<TicketsController>(c => c.Edit(ids));

        Assert.Contains("Printer jammed", form);
        Assert.Contains("Scanner offline", form);
        Assert.Contains("name=\"Mode\" value=\"edit\"", form);
        Assert.Contains($"name=\"TicketIds\" type=\"hidden\" value=\"{ids}\"", form);

        var result = site.Controller<TicketsController>().Edit(new TicketsEditModel
        {
            TicketIds = ids,
            mHdTicketNoticeEnabled = true,
            mHdTicketNotice = "Toner replaced on floor 2",
        });

        var redirect = Assert.IsType<RedirectToActionResult>(result);
        Assert.Null(redirect.RouteValues?["afterTicketsActionMessage"]);
        Assert.Equal(2, Convert.ToInt32(site.Scalar("SELECT COUNT(*) FROM dbo.tHdTicket WHERE iHdTicketId IN (@a, @b) AND mHdTicketNotice = N'Toner replaced on floor 2'", ("@a", first), ("@b", second))));
    }

    [Fact]
    public async Task TicketsFromMails_ListsTheStoredMail()
    {
        using var site = new ViewRendering();
        var eml = Encoding.UTF8.GetBytes("From: Ann Archer <ann.archer@example.test>\r\nTo: desk@example.test\r\nSubject: Badge reader broken\r\n" +
            "Date: Mon, 14 Dec 2026 07:00:00 +0000\r\nMIME-Version: 1.0\r\nContent-Type: text/plain; charset=utf-8\r\n\r\nThe badge reader at the door is dark.\r\n");
        int mailId = Convert.ToInt32(site.Scalar("INSERT dbo.ReceivedMessage (EmlMail, Created) OUTPUT INSERTED.id VALUES (@eml, GETUTCDATE())", ("@eml", eml)));

        var html = await site.RenderAsync<TicketsController>(c => c.TicketsFromMails(mailId.ToString()));

        Assert.Contains("Badge reader broken", html);
        Assert.Contains("ann.archer@example.test", html);
        Assert.Contains($"name=\"stringEmailIds\" type=\"hidden\" value=\"{mailId}\"", html);
        Assert.Contains("action=\"/Tickets/TicketsFromMails\"", html);
    }
}
