/*
 * Renders the knowledge base and news pages on a fresh database and checks the HTML, the stored
 * rows and one article's JSON. The knowledge tests insert service 7, make the signed-in person its
 * solver, and link articles to it through ArticleHdSection. The list, search and edit-form checks
 * render through RenderAsync. The article post and SelectArticle call the controller directly and
 * inspect the result it returns.
 */
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Routing;
using Mimerex.WebApp.Controllers.SD;
using Mimerex.WebApp.Models;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// The knowledge base and the news list, rendered behind the licence check through ViewRendering, on
/// a fresh database holding one service whose team the signed-in person is in, articles of the
/// service and one news post: the article list, a search with text, an article posted through its
/// form and shown by its edit form, the news list.
/// </summary>
public class KnowledgeAndNewsViewsTests
{
    [Fact]
    public async Task KnowledgeBase_ListsTheServicesArticle()
    {
        using var site = new ViewRendering();
        // Service 7 with the signed-in person as its solver; the article is then linked to that
        // service.
        site.Scalar("INSERT dbo.tHdSection (iHdSectionId, sHdSection) VALUES (7, N'IT support')");
        site.Scalar("INSERT dbo.HdSectionSolver (PersonId, HdSectionId) VALUES (@person, 7)", ("@person", site.PersonId));
        int articleId = Convert.ToInt32(site.Scalar(@"INSERT dbo.tArticle (sArticle, mArticleAnnotation, LocaleId, dArticleCreated, liArticleAuthorPersonId)
            OUTPUT INSERTED.iArticleId VALUES (N'Clearing a paper jam', N'Open tray 2 and pull the sheet out.', 1033, GETUTCDATE(), @person)", ("@person", site.PersonId)));
        site.Scalar("INSERT dbo.ArticleHdSection (ArticleId, SectionId) VALUES (@article, 7)", ("@article", articleId));

        // The index page gives the heading and the list's address, while the articles themselves
        // come from the separate list render below.
        var index = await site.RenderAsync<KnowledgeBaseController>(c => c.Index(null, null));
        Assert.Contains("Knowledge base", index);
        Assert.Contains("/KnowledgeBase/GetKnowledgeList", index);

        var list = await site.RenderAsync<KnowledgeBaseController>(c => c.GetKnowledgeListAsync(null, false, false, null, default));
        Assert.Contains("Clearing a paper jam", list);
        Assert.Contains("Open tray 2 and pull the sheet out.", list);
        // The article's link carries its id.
        Assert.Contains($"/Knowledge?id={articleId}", list);
    }

    [Fact]
    public async Task KnowledgeSearch_WithText_FindsTheArticle()
    {
        using var site = new ViewRendering();
        site.Scalar("INSERT dbo.tHdSection (iHdSectionId, sHdSection) VALUES (7, N'IT support')");
        site.Scalar("INSERT dbo.HdSectionSolver (PersonId, HdSectionId) VALUES (@person, 7)", ("@person", site.PersonId));
        // Two articles, with mArticle also set to the summary. Only the first holds the words
        // searched for.
        foreach (var (title, summary) in new[] { ("Clearing a paper jam", "Open tray 2 and pull the sheet out."), ("Resetting the VPN", "Sign out and in again.") })
        {
            int id = Convert.ToInt32(site.Scalar(@"INSERT dbo.tArticle (sArticle, mArticleAnnotation, mArticle, LocaleId, dArticleCreated, liArticleAuthorPersonId)
                OUTPUT INSERTED.iArticleId VALUES (@title, @summary, @summary, 1033, GETUTCDATE(), @person)", ("@title", title), ("@summary", summary), ("@person", site.PersonId)));
            site.Scalar("INSERT dbo.ArticleHdSection (ArticleId, SectionId) VALUES (@article, 7)", ("@article", id));
        }

        // The search text has two spaces between its words, yet it must still find the title with
        // one space, while the VPN article must not appear.
        var list = await site.RenderAsync<KnowledgeBaseController>(c => c.GetKnowledgeListAsync("paper  jam", false, false, null, default));

        Assert.Contains("Clearing a paper jam", list);
        Assert.DoesNotContain("Resetting the VPN", list);
    }

    [Fact]
    public async Task PostedArticleForm_StoresTheArticle_ItsEditFormShowsIt()
    {
        using var site = new ViewRendering();
        site.Scalar("INSERT dbo.tHdSection (iHdSectionId, sHdSection) VALUES (7, N'IT support')");
        site.Scalar("INSERT dbo.HdSectionSolver (PersonId, HdSectionId) VALUES (@person, 7)", ("@person", site.PersonId));

        var controller = site.Get<KnowledgeController>();
        // Edit is called directly rather than rendered, so the controller gets a hand-built
        // context on the site's request.
        controller.ControllerContext = new ControllerContext(new ActionContext(site.HttpContext, new RouteData(), new ControllerActionDescriptor()));
        // AttachedToServicesIds "7" ties the article to service 7; the ArticleHdSection count
        // below checks that link.
        var result = controller.Edit(new Knowledge
        {
            sArticle = "Clearing a paper jam",
            mArticleAnnotation = "Open tray 2.",
            HtmlArticle = "<p>Open tray 2 and pull the sheet out.</p>",
            AttachedToServicesIds = "7",
            Order = 10,
        });

        Assert.IsType<RedirectToActionResult>(result);
        // The article is found by title, author and HTML body together, so the post must store all
        // three.
        int articleId = Convert.ToInt32(site.Scalar("SELECT iArticleId FROM dbo.tArticle WHERE sArticle = N'Clearing a paper jam' AND liArticleAuthorPersonId = @person AND HtmlArticle LIKE N'%pull the sheet out.%'", ("@person", site.PersonId)));
        Assert.Equal(1, Convert.ToInt32(site.Scalar("SELECT COUNT(*) FROM dbo.ArticleHdSection WHERE ArticleId = @article AND SectionId = 7", ("@article", articleId))));

        var form = await site.RenderAsync<KnowledgeController>(c => c.Edit(articleId));
        Assert.Contains("action=\"/Knowledge/Edit\"", form);
        Assert.Contains("value=\"Clearing a paper jam\"", form);
        Assert.Contains("pull the sheet out.", form);
        // The edit form must carry the article id as a hidden field, with its attributes in
        // exactly this order.
        Assert.Contains($"name=\"iArticleId\" type=\"hidden\" value=\"{articleId}\"", form);
    }

    [Fact]
    public void SelectArticle_ShowingTheSameInlineImageTwice_GivesTheArticleWithBothImagesFromTheUploadFolder()
    {
        using var site = new ViewRendering();
        site.Scalar("INSERT dbo.tHdSection (iHdSectionId, sHdSection) VALUES (7, N'IT support')");
        site.Scalar("INSERT dbo.HdSectionSolver (PersonId, HdSectionId) VALUES (@person, 7)", ("@person", site.PersonId));
        int articleId = Convert.ToInt32(site.Scalar(@"INSERT dbo.tArticle (sArticle, mArticleAnnotation, LocaleId, dArticleCreated, liArticleAuthorPersonId)
            OUTPUT INSERTED.iArticleId VALUES (N'Clearing a paper jam', N'Open tray 2.', 1033, GETUTCDATE(), @person)", ("@person", site.PersonId)));
        site.Scalar("INSERT dbo.ArticleHdSection (ArticleId, SectionId) VALUES (@article, 7)", ("@article", articleId));
        // An image document of the article, flagged EmbededImage; SCOPE_IDENTITY returns its new
        // id for the placeholders.
        int image = Convert.ToInt32(site.Scalar(@"INSERT dbo.tDocument (liDocumentArticleId, sDocument, sDocumentContentType, oDocument, EmbededImage)
            VALUES (@article, N'tray.png', N'image/png', 0x89504E47, 1); SELECT SCOPE_IDENTITY()", ("@article", articleId)));
        // the tray shown before and after the step
        site.Scalar("UPDATE dbo.tArticle SET HtmlArticle = @html WHERE iArticleId = @article; SELECT 0",
            ("@html", $"<p><img src=\"[$cid:{image}$]\" /> Open tray 2.</p><p><img src=\"[$cid:{image}$]\" /> Close it.</p>"), ("@article", articleId));
        // The request carries the X-Requested-With header that script requests send.
        site.HttpContext.Request.Headers["X-Requested-With"] = "XMLHttpRequest";

        var result = site.Controller<KnowledgeBaseController>().SelectArticle(articleId, Guid.NewGuid().ToString(), true);

        string html = Assert.IsType<SelectedKnowledge>(Assert.IsType<JsonResult>(result).Value).HtmlArticle;
        // Both [$cid:id$] placeholders must be replaced: two /Document/Temporary links, one for
        // each occurrence, even though both name the same document.
        Assert.DoesNotContain("[$cid:", html);
        Assert.Equal(2, Regex.Matches(html, "/Document/Temporary").Count);
    }

    [Fact]
    public async Task NewsList_ShowsThePost()
    {
        using var site = new ViewRendering();
        // A news post in locale 1033 with ShowToRequesters set; its id is read back for the link
        // check.
        int newsId = Convert.ToInt32(site.Scalar(@"INSERT dbo.News (Subject, HtmlText, CreatedDate, CreatedByPersonId, Important, [Order], ShowToRequesters, PublishToTenants, LocaleId)
            OUTPUT INSERTED.id VALUES (N'Printers moved', N'<p>The printers are now on floor 3.</p>', GETUTCDATE(), @person, 0, 0, 1, 0, 1033)", ("@person", site.PersonId)));

        var html = await site.RenderAsync<NewsController>(c => c.Index());

        Assert.Contains("Printers moved", html);
        // The news list links the post by its id.
        Assert.Contains($"/News/ShowNews/{newsId}", html);
    }
}
