/*
 * Renders four admin-side pages as a member of the admin groups and checks their HTML, or the
 * database afterwards. AdministratorsSite builds the shared ViewRendering, and each test renders a
 * controller action through RenderAsync. The feedback test also drives the form's post by hand: it
 * resolves a request through the status service, takes the feedback id from the link, rebuilds the
 * hidden fields from the rendered page and calls the same controller again on the site's
 * HttpContext, now turned into a POST. Setup runs as raw SQL through Scalar, and multi-statement
 * batches end in SELECT 0 so they return a value.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using Mimerex.WebApp.Controllers.Common;
using Mimerex.WebApp.Controllers.SD;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Service.SD.Ticket.Interfaces;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// The Outlook add-in pane, the overtime corrections page, a closed request's feedback page and Entra's
/// admin consent answer, rendered behind the licence check through ViewRendering on a fresh database,
/// signed in as a member of the administrators' and asset administrators' groups.
/// </summary>
public class AddinOvertimeFeedbackConsentViewsTests
{
    /// <summary>
    /// Returns a new site whose signed-in person has been added to the groups with RoleBehaviorId 3
    /// and then 8; other test classes reuse it.
    /// </summary>
    internal static ViewRendering AdministratorsSite()
    {
        var site = new ViewRendering();
        // Read only for its side effect, ahead of the static tRole calls below, which are given no
        // site.
        _ = site.Services;
        foreach (int behavior in new[] { 3, 8 })
            tRole.AddMembersToGroup(Convert.ToInt32(site.Scalar("SELECT iRoleId FROM dbo.tRole WHERE RoleBehaviorId = @behavior", ("@behavior", behavior))), null, site.PersonId.ToString());
        return site;
    }

    [Fact]
    public async Task OutlookAddin_ForASenderWithoutRequests_ListsTheLastDisplayedRequest()
    {
        using var site = AdministratorsSite();
        // a new ticket counts as displayed by its requester
        int ticketId = TicketViewsTests.MakeTicket(site);

        // The argument is the sender's mail address; the page must echo it and list the ticket as
        // an li element keyed by the ticket's id.
        var html = await site.RenderAsync<OutlookAddinController>(c => c.Index("jana.nova@example.test"));

        Assert.Contains("jana.nova@example.test", html);
        Assert.Contains($"<li data-id=\"{ticketId}\">", html);
        Assert.Contains("Printer jammed", html);
    }

    [Fact]
    public async Task OvertimeDisposal_ListsTheCorrectionsUnderTheAttendanceLink()
    {
        using var site = AdministratorsSite();
        // Stores one correction of 1.5 hours with a note straight through the controller, before
        // the page is rendered.
        site.Controller<AttendanceController>().AddOvertimeDisposal(new AttendanceOvertimeDispose
        {
            PersonId = site.PersonId,
            Hours = 1.5,
            OvertimeDate = new CustomDateTimeModel(new DateTime(2026, 11, 6, 12, 0, 0, DateTimeKind.Utc)),
            Notes = "Dentist",
        });

        // Renders the corrections page for the same person the correction was stored for.
        var html = await site.RenderAsync<AttendanceController>(c => c.OvertimeDisposal(site.PersonId, null, null, null));

        Assert.Contains("<a href=\"/Attendance\">", html);
        // The rows are not in the page itself: FirstSelectAsync runs the grid's first select
        // callback, and the note is looked for in its rowsHtml.
        Assert.Contains("Dentist", (string)(await GridPage.FirstSelectAsync(site, html))["rowsHtml"]!);
    }

    [Fact]
    public async Task Feedback_OfAResolvedRequest_StoresThePostedRating()
    {
        using var site = AdministratorsSite();
        // the administrators solve the service's requests of the administrators
        site.Scalar(@"INSERT dbo.tHdSectionRights (liHdSectionRightsHdSectionId, liHdSectionRightsRoleId, Solver, Manager, RequesterRoleId)
            SELECT 7, iRoleId, N'1', N'0', iRoleId FROM dbo.tRole WHERE RoleBehaviorId = 3; EXEC dbo.spUpdateHdSectionRightsCache; SELECT 0");
        int ticketId = TicketViewsTests.MakeTicket(site);
        // Feedback is switched on for section 7 only after the ticket exists and before it is
        // resolved.
        site.Scalar("UPDATE dbo.tHdSection SET UseFeedback = 1 WHERE iHdSectionId = 7");
        // the service's process goes from New to Resolved; the request is resolved as the resolve form does it
        site.Scalar(@"INSERT dbo.TicketState (TicketTypeId, TicketStateBehaviorId, TicketState) SELECT TicketTypeId, 3, N'Resolved' FROM dbo.tHdSection WHERE iHdSectionId = 7;
            INSERT dbo.TicketStateRelation (BeginTicketStateId, EndTicketStateId) SELECT n.id, r.id FROM dbo.TicketState n JOIN dbo.TicketState r ON r.TicketTypeId = n.TicketTypeId AND r.TicketState = N'Resolved' WHERE n.TicketState = N'New'; SELECT 0");
        site.Get<ITicketStatusChangeService>().ResolveTicket(new TicketResolveModel(ticketId) { RequesterNotice = "<p>Paper removed.</p>" });
        // the link the resolved request's mail carries
        string link = site.Get<Mimerex.API.SD.Service.Interfaces.ITicketService>().GetFeedbackUrl(ticketId);
        // Takes the 36-character id (32 hex digits and 4 hyphens) at the end of the link; if the
        // link has another shape, the group is empty.
        string feedbackId = Regex.Match(link, "/Feedback\\?Id=([0-9A-Fa-f-]{36})$").Groups[1].Value;

        // The second argument becomes the query string, so the page reads Id from it, as it would
        // from the mail's link.
        var page = await site.RenderAsync<FeedbackController>(c => c.Index(), "Id=" + feedbackId);
        Assert.Contains("Printer jammed", page);
        Assert.Contains("name=\"FeedbackGeneral\" value=\"1\"", page);
        Assert.Contains("name=\"c-rating-FeedbackSolveSpeedHidden\"", page);

        // the form's hidden fields (the id among them) and the "satisfied" answer, posted to /Feedback as the form posts them
        var form = Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]+)\" value=\"([^\"]*)\"")
            .ToDictionary(m => WebUtility.HtmlDecode(m.Groups[1].Value), m => new StringValues(WebUtility.HtmlDecode(m.Groups[2].Value)));
        form["FeedbackGeneral"] = "1";
        // The query string is cleared so the post carries the id only in its form fields.
        site.HttpContext.Request.QueryString = QueryString.Empty;
        site.HttpContext.Request.Method = "POST";
        site.HttpContext.Request.ContentType = "application/x-www-form-urlencoded";
        site.HttpContext.Request.Form = new FormCollection(form);
        // The same parameterless Index is called again, now on a POST request holding the built
        // form, and the test expects a redirect.
        var posted = site.Controller<FeedbackController>().Index();

        Assert.IsType<RedirectResult>(posted);
        // The ticket's FeedbackGeneral holds the id of a tColumnValue row; the join reads that
        // value's nOrder, which must equal the posted 1.
        Assert.Equal(1, Convert.ToInt32(site.Scalar(@"SELECT v.nOrder FROM dbo.tHdTicket t JOIN dbo.tColumnValue v ON v.iColumnValueId = t.FeedbackGeneral
            JOIN dbo.tColumn c ON c.iColumnId = v.liColumnId AND c.sColumn = N'FeedbackGeneral' WHERE t.iHdTicketId = @id", ("@id", ticketId))));
        var confirmation = await site.RenderAsync<FeedbackController>(c => c.Confirmation());
        // The page is decoded first because the localized text may contain characters the view
        // encodes.
        Assert.Contains(Resources.Localization.FeedbackRecorded, WebUtility.HtmlDecode(confirmation));
    }

    [Fact]
    public async Task AdminConsentAnswer_ShowsTheGrantOrTheError()
    {
        using var site = AdministratorsSite();

        // state carries a number and a service name after a colon; the granted page must show that
        // name.
        var granted = await site.RenderAsync<AccountController>(c => c.LoginMicrosoftEndpoint(), "admin_consent=True&tenant=4b1e0c2a-6f1d-4c55-9c1e-2f6a7d3b9e10&state=1:Intune");
        // The same answer with error fields added; error_description is URL-encoded, with %3A a
        // colon and + a space, so the page must show it decoded.
        var refused = await site.RenderAsync<AccountController>(c => c.LoginMicrosoftEndpoint(),
            "admin_consent=True&tenant=4b1e0c2a-6f1d-4c55-9c1e-2f6a7d3b9e10&state=1:Intune&error=access_denied&error_description=AADSTS65004%3A+User+declined+to+consent");

        Assert.Contains(Resources.Localization.ConsentProvided, granted);
        Assert.Contains("Intune", granted);
        Assert.Contains("access_denied", refused);
        Assert.Contains("User declined to consent", refused);
    }
}
