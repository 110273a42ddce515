using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Article;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Common;
/// <summary>
/// Static entry point for the search of articles from outside sources (the knowledge base routes of
/// the web app and the REST API), through ActionInvoker like the other facades.
/// </summary>
public static class ExternalArticle
{
    public static async Task<IEnumerable<ExternalArticleModel>> SearchAsync(ArticleSearchSetting settings, CancellationToken cancellationToken = default)
        => await ActionInvoker<IExternalArticleService>.InvokeActionAsync(service => service.SearchAsync(settings, cancellationToken));
}
