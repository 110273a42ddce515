using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Primitives;
using Mimerex.WebApp.Controllers.SD;
using Mimerex.WebApp.Models.SD.Portal;
using Mimerex.WebApp.ViewModels.SD.Ticket;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// The portal through ViewRendering, on a fresh database: the sample service's form (Database/099's
/// "Technical support") as GetCatalogBlock gives it, sent to CreateTicket; a knowledge article's view.
/// </summary>
public class PortalTests
{
    [Fact]
    public async Task ServiceForm_SentToCreateTicket_StoresTheRequest()
    {
        using var site = new ViewRendering();
        site.Scalar("INSERT dbo.tSlaRights (liHdSectionId, liSlaRightsSlaId, liSlaRightsPersonId, bSlaRightsDefault) VALUES (2, 3, @person, 1)", ("@person", site.PersonId));

        var (_, ticketId) = await SendServiceFormAsync(site, "Printer does not print");

        Assert.Equal(2, Convert.ToInt32(site.Scalar("SELECT liHdTicketHdSectionId FROM dbo.tHdTicket WHERE iHdTicketId = @id AND sHdTicket = N'Printer does not print' AND liHdTicketUserPersonId = @person",
            ("@id", ticketId), ("@person", site.PersonId))));
    }

    [Fact]
    public async Task ServiceFormWithoutAttachments_SentToCreateTicket_StoresTheRequest()
    {
        using var site = new ViewRendering();
        site.Scalar("INSERT dbo.tSlaRights (liHdSectionId, liSlaRightsSlaId, liSlaRightsPersonId, bSlaRightsDefault) VALUES (2, 3, @person, 1)", ("@person", site.PersonId));
        // the service's form as the form editor stores it with only the subject and the description
        site.Scalar(@"INSERT dbo.NewTicketFormColumn (SectionId, ColumnId, [Order], [Column], Required)
            SELECT 2, iColumnId, CASE sColumn WHEN N'sHdTicket' THEN 0 ELSE 1 END, 0, 0 FROM dbo.tColumn WHERE sTable = N'tHdTicket' AND sColumn IN (N'sHdTicket', N'@Description'); SELECT 0");

        var (html, ticketId) = await SendServiceFormAsync(site, "Monitor flickers");

        Assert.DoesNotContain("Attachments.UniqueUploadId", html);
        Assert.Equal(2, Convert.ToInt32(site.Scalar("SELECT liHdTicketHdSectionId FROM dbo.tHdTicket WHERE iHdTicketId = @id AND sHdTicket = N'Monitor flickers'", ("@id", ticketId))));
    }

    /// <summary>
    /// Service 2's form as GetCatalogBlock gives it, sent to CreateTicket as the browser sends it
    /// (an unchecked box not) with the subject filled in: the form's html and the new ticket's id.
    /// </summary>
    static async Task<(string html, int ticketId)> SendServiceFormAsync(ViewRendering site, string subject)
    {
        var block = (JsonResult)await site.Controller<PortalController>().GetCatalogBlockAsync(2, PortalBlockType.Form, null, 2, default);
        string html = (string)block.Value!.GetType().GetProperty("html")!.GetValue(block.Value)!;
        var form = Regex.Matches(html, "<input\\b[^>]*?\\bname=\"([^\"]+)\"[^>]*?\\bvalue=\"([^\"]*)\"[^>]*>")
            .Where(m => !m.Value.Contains("type=\"checkbox\"") || m.Value.Contains("checked"))
            .GroupBy(m => WebUtility.HtmlDecode(m.Groups[1].Value), m => WebUtility.HtmlDecode(m.Groups[2].Value))
            .ToDictionary(g => g.Key, g => new StringValues(g.ToArray()));
        form["sHdTicket"] = subject;
        site.HttpContext.Request.Method = "POST";
        site.HttpContext.Request.ContentType = "application/x-www-form-urlencoded";
        site.HttpContext.Request.Form = new FormCollection(form);
        var portal = site.Controller<PortalController>();
        var posted = new NewTicketFromCatalogViewModel();
        await portal.TryUpdateModelAsync(posted, "", new FormValueProvider(BindingSource.Form, site.HttpContext.Request.Form, CultureInfo.InvariantCulture));

        var created = (JsonResult)await portal.CreateTicket(posted, default);
        return (html, (int)created.Value!.GetType().GetProperty("href")!.GetValue(created.Value)!);
    }

    [Fact]
    public async Task OpenedArticle_CountsAView()
    {
        using var site = new ViewRendering();
        int articleId = Convert.ToInt32(site.Scalar(@"INSERT dbo.tArticle (sArticle, mArticleAnnotation, LocaleId, dArticleCreated, liArticleAuthorPersonId)
            OUTPUT INSERTED.iArticleId VALUES (N'Clearing a paper jam', N'Open tray 2.', 1033, GETUTCDATE(), @person)", ("@person", site.PersonId)));

        // the article page posts Feedback without a rating when it opens
        Assert.IsType<OkResult>(await site.Controller<KnowledgeController>().FeedbackAsync(articleId));
        Assert.Equal(DBNull.Value, site.Scalar("SELECT Rating FROM dbo.KnowledgeFeedback WHERE KnowledgeId = @id AND PersonId = @person", ("@id", articleId), ("@person", site.PersonId)));
    }
}
