using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.WebApp.Controllers.SD;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// A guest requester's ticket page (Ticket/Index/?Guid=…, the link of the requester's mails and the feedback
/// page) opened by a visitor who isn't signed in, rendered behind the licence check on a fresh database.
/// </summary>
public class GuestTicketPageTests
{
    [Fact]
    public async Task GuestsLink_NotSignedIn_ShowsTheTicketsLog()
    {
        using var site = new ViewRendering();
        int ticketId = TicketViewsTests.MakeTicket(site);
        // the ticket's requester is the guest person (known by a mail address), and its service's guests may see tickets
        site.Scalar("UPDATE dbo.tHdTicket SET liHdTicketUserPersonId = (SELECT iPersonId FROM dbo.tPerson WHERE bPersonGuest = 1), sHdTicketUserEmail = N'pat@example.com' WHERE iHdTicketId = @id", ("@id", ticketId));
        site.Scalar("UPDATE dbo.tHdSection SET GuestCanSeeTickets = 1 WHERE iHdSectionId = 7");
        // the link the requester's mails carry
        string route = site.Get<ITicketRequesterUrlService>().GetTicketRouteForRequesterNotification(ticketId);
        Assert.StartsWith("Index/?Guid=", route);

        // the site's controller in a request of that link, not signed in
        var ticket = site.Controller<TicketController>();
        site.HttpContext.Request.QueryString = new QueryString(route["Index/".Length..]);
        site.HttpContext.User = new ClaimsPrincipal(new ClaimsIdentity());
        var result = Assert.IsType<ViewResult>(await ticket.Index(null, null, guid: Guid.Parse(route["Index/?Guid=".Length..])));
        ticket.OnActionExecuted(new ActionExecutedContext(ticket.ControllerContext, new List<IFilterMetadata>(), ticket) { Result = result });
        await result.ExecuteResultAsync(ticket.ControllerContext);
        site.HttpContext.Response.Body.Position = 0;
        var html = await new StreamReader(site.HttpContext.Response.Body).ReadToEndAsync();

        Assert.Contains("[#" + ticketId + "]", html);
        Assert.Contains("The printer on floor 2 is jammed.", html);
    }
}
