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
/// The feedback page (/Feedback?Id=…, the link of the request's mail) sent by a requester who isn't signed in,
/// behind the licence check through ViewRendering on a fresh database.
/// </summary>
public class FeedbackAnonymousSendTests
{
    [Fact]
    public async Task SendNotSignedIn_StoresTheAnswerAndLandsOnTheConfirmation()
    {
        using var site = new ViewRendering();
        int ticketId = TicketViewsTests.MakeTicket(site);
        site.Scalar("UPDATE dbo.tHdSection SET UseFeedback = 1 WHERE iHdSectionId = 7");
        string link = site.Get<Mimerex.API.SD.Service.Interfaces.ITicketService>().GetFeedbackUrl(ticketId);
        string feedbackId = Regex.Match(link, "/Feedback\\?Id=([0-9A-Fa-f-]{36})$").Groups[1].Value;
        var page = await site.RenderAsync<FeedbackController>(c => c.Index(), "Id=" + feedbackId);

        // the form's hidden fields, Yes and a comment, posted by a visitor who isn't signed in
        var form = Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]+)\" value=\"([^\"]*)\"")
            .ToDictionary(m => WebUtility.HtmlDecode(m.Groups[1].Value), m => new StringValues(WebUtility.HtmlDecode(m.Groups[2].Value)));
        form["FeedbackGeneral"] = "1";
        form["ColumnsControl[FeedbackColumnsControl].FeedbackComment.Value"] = "Quick";
        site.HttpContext.User = new ClaimsPrincipal(new ClaimsIdentity());
        // the site's request culture when the browser names none (a visitor's locale is the culture's)
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("en-US");
        site.HttpContext.Request.QueryString = QueryString.Empty;
        site.HttpContext.Request.Method = "POST";
        site.HttpContext.Request.ContentType = "application/x-www-form-urlencoded";
        site.HttpContext.Request.Form = new FormCollection(form);
        var feedback = ActivatorUtilities.CreateInstance<FeedbackController>(site.Services);
        var route = new RouteData { Values = { ["controller"] = "Feedback", ["action"] = "Index" } };
        feedback.ControllerContext = new ControllerContext(new ActionContext(site.HttpContext, route, new ControllerActionDescriptor()));

        Assert.Equal("~/Feedback/Confirmation", Assert.IsType<RedirectResult>(feedback.Index()).Url);
        Assert.Equal("Quick", site.Scalar("SELECT FeedbackComment FROM dbo.tHdTicket WHERE iHdTicketId = @id", ("@id", ticketId)));
        Assert.Equal(1, Convert.ToInt32(site.Scalar("SELECT v.nOrder FROM dbo.tHdTicket t JOIN dbo.tColumnValue v ON v.iColumnValueId = t.FeedbackGeneral WHERE t.iHdTicketId = @id", ("@id", ticketId))));
    }
}
