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
/// The portal through ViewRendering, on a fresh database: a knowledge article's view.
/// </summary>
public class PortalTests
{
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
