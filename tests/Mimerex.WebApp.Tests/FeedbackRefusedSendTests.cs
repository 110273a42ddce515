using System.Net;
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
/// The feedback page (/Feedback?Id=…, the link of the request's mail) sent without a Yes or No: the page that
/// comes back, rendered behind the licence check through ViewRendering on a fresh database.
/// </summary>
public class FeedbackRefusedSendTests
{
    [Fact]
    public async Task SendWithoutYesOrNo_ComesBackWithTheTicketsId()
    {
        using var site = new ViewRendering();
        int ticketId = TicketViewsTests.MakeTicket(site);
        site.Scalar("UPDATE dbo.tHdSection SET UseFeedback = 1 WHERE iHdSectionId = 7");
        string link = site.Get<Mimerex.API.SD.Service.Interfaces.ITicketService>().GetFeedbackUrl(ticketId);
        string feedbackId = Regex.Match(link, "/Feedback\\?Id=([0-9A-Fa-f-]{36})$").Groups[1].Value;
        var page = await site.RenderAsync<FeedbackController>(c => c.Index(), "Id=" + feedbackId);

        // the form's hidden fields and three stars, as the page posts them with no Yes/No chosen
        var form = Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]+)\" value=\"([^\"]*)\"")
            .ToDictionary(m => WebUtility.HtmlDecode(m.Groups[1].Value), m => new StringValues(WebUtility.HtmlDecode(m.Groups[2].Value)));
        form["c-rating-FeedbackSolveSpeedHidden"] = form["c-rating-FeedbackProfessionalityHidden"] = form["c-rating-FeedbackExpertiseHidden"] = "3";
        site.HttpContext.Request.QueryString = QueryString.Empty;
        site.HttpContext.Request.Method = "POST";
        site.HttpContext.Request.ContentType = "application/x-www-form-urlencoded";
        site.HttpContext.Request.Form = new FormCollection(form);
        // a new controller of the site's provider (its scoped one keeps the opened page's view bag), as a new request has
        var feedback = ActivatorUtilities.CreateInstance<FeedbackController>(site.Services);
        var route = new RouteData { Values = { ["controller"] = "Feedback", ["action"] = "Index" } };
        feedback.ControllerContext = new ControllerContext(new ActionContext(site.HttpContext, route, new ControllerActionDescriptor()));
        var refused = Assert.IsType<ViewResult>(feedback.Index());
        site.HttpContext.Response.Body = new MemoryStream();
        await refused.ExecuteResultAsync(feedback.ControllerContext);
        site.HttpContext.Response.Body.Position = 0;
        var html = WebUtility.HtmlDecode(await new StreamReader(site.HttpContext.Response.Body).ReadToEndAsync());

        Assert.Contains($"<input type=\"hidden\" name=\"Id\" value=\"{feedbackId}\" />", html);
        Assert.Contains(Resources.Localization.FillInThisField, html);
        Assert.Contains("[#" + ticketId + "] Printer jammed", html);
    }
}
