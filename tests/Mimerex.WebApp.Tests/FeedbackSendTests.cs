using System.Net;
using System.Security.Claims;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;
using Mimerex.WebApp.Controllers.SD;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// The feedback page (/Feedback?Id=…, the link of the request's mail) sent, behind the licence check through
/// ViewRendering on a fresh database: the page opened, its form posted as a new request.
/// </summary>
public class FeedbackSendTests
{
    [Fact]
    public async Task SendWithoutYesOrNo_ComesBackWithTheTicketsId()
    {
        using var site = new ViewRendering();
        var (ticketId, feedbackId, page) = await OpenAsync(site);
        var feedback = Post(site, page, form =>
            form["c-rating-FeedbackSolveSpeedHidden"] = form["c-rating-FeedbackProfessionalityHidden"] = form["c-rating-FeedbackExpertiseHidden"] = "3");

        var refused = Assert.IsType<ViewResult>(feedback.Index());
        site.HttpContext.Response.Body = new MemoryStream();
        await refused.ExecuteResultAsync(feedback.ControllerContext);
        site.HttpContext.Response.Body.Position = 0;
        var html = WebUtility.HtmlDecode(await new StreamReader(site.HttpContext.Response.Body).ReadToEndAsync());

        Assert.Contains($"<input type=\"hidden\" name=\"Id\" value=\"{feedbackId}\" />", html);
        Assert.Contains(Resources.Localization.FillInThisField, html);
        Assert.Contains("[#" + ticketId + "] Printer jammed", html);
    }

    [Fact]
    public async Task SendNotSignedIn_StoresTheAnswerAndLandsOnTheConfirmation()
    {
        using var site = new ViewRendering();
        var (ticketId, _, page) = await OpenAsync(site);
        var feedback = Post(site, page, form =>
        {
            form["FeedbackGeneral"] = "1";
            form["ColumnsControl[FeedbackColumnsControl].FeedbackComment.Value"] = "Quick";
            site.HttpContext.User = new ClaimsPrincipal(new ClaimsIdentity());
            // the site's request culture when the browser names none (a visitor's locale is the culture's)
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("en-US");
        });

        Assert.Equal("~/Feedback/Confirmation", Assert.IsType<RedirectResult>(feedback.Index()).Url);
        Assert.Equal("Quick", site.Scalar("SELECT FeedbackComment FROM dbo.tHdTicket WHERE iHdTicketId = @id", ("@id", ticketId)));
        Assert.Equal(1, Convert.ToInt32(site.Scalar("SELECT v.nOrder FROM dbo.tHdTicket t JOIN dbo.tColumnValue v ON v.iColumnValueId = t.FeedbackGeneral WHERE t.iHdTicketId = @id", ("@id", ticketId))));
    }

    /// <summary>A new ticket's feedback page, opened by its link.</summary>
    static async Task<(int TicketId, string FeedbackId, string Page)> OpenAsync(ViewRendering site)
    {
        int ticketId = TicketViewsTests.MakeTicket(site);
        site.Scalar("UPDATE dbo.tHdSection SET UseFeedback = 1 WHERE iHdSectionId = 7");
        string link = site.Get<Mimerex.API.SD.Service.Interfaces.ITicketService>().GetFeedbackUrl(ticketId);
        string feedbackId = Regex.Match(link, "/Feedback\\?Id=([0-9A-Fa-f-]{36})$").Groups[1].Value;
        return (ticketId, feedbackId, await site.RenderAsync<FeedbackController>(c => c.Index(), "Id=" + feedbackId));
    }

    /// <summary>
    /// The page's hidden fields, filled in by <paramref name="fill"/>, set as the post of a new request; gives the
    /// controller that takes it (its Index not yet called; not async, so the request it sets stays the caller's).
    /// </summary>
    static FeedbackController Post(ViewRendering site, string page, Action<Dictionary<string, StringValues>> fill)
    {
        var form = Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]+)\" value=\"([^\"]*)\"")
            .ToDictionary(m => WebUtility.HtmlDecode(m.Groups[1].Value), m => new StringValues(WebUtility.HtmlDecode(m.Groups[2].Value)));
        fill(form);
        site.HttpContext.Request.QueryString = QueryString.Empty;
        site.HttpContext.Request.Method = "POST";
        site.HttpContext.Request.ContentType = "application/x-www-form-urlencoded";
        site.HttpContext.Request.Form = new FormCollection(form);
        // a new controller of the site's provider (its scoped one keeps the opened page's view bag), as a new request has
        var feedback = ActivatorUtilities.CreateInstance<FeedbackController>(site.Services);
        var route = new RouteData { Values = { ["controller"] = "Feedback", ["action"] = "Index" } };
        feedback.ControllerContext = new ControllerContext(new ActionContext(site.HttpContext, route, new ControllerActionDescriptor()));
        return feedback;
    }
}
