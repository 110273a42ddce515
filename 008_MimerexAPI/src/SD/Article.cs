using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.SD;

/// <summary>
/// Static entry points for knowledge base articles (the REST API's feedback route), through
/// ActionInvoker like the other facades.
/// </summary>
public static class Article
{
    public static async Task<bool> CanReadAsync(int articleId, int? personId, CancellationToken cancellationToken = default)
        => await ActionInvoker<IArticleService>.InvokeActionAsync(service => service.CanReadAsync(articleId, personId, cancellationToken));

    public static async Task FeedbackAsync(int articleId, int personId, bool rating, CancellationToken cancellationToken = default)
        => await ActionInvoker<IArticleService>.InvokeActionAsync(service => service.FeedbackAsync(articleId, personId, rating, cancellationToken));

    /// <summary>A visit: feedback without a rating, which records the first one and never clears a rating.</summary>
    public static async Task ViewAsync(int articleId, int personId, CancellationToken cancellationToken = default)
        => await ActionInvoker<IArticleService>.InvokeActionAsync(service => service.FeedbackAsync(articleId, personId, null, cancellationToken));

    /// <summary>Translates the article into the locale; false when it could not be translated.</summary>
    public static bool TranslateToLanguage(int articleId, int localeId)
        => ActionInvoker<IArticleService>.InvokeAction(service => service.TranslateToLanguage(articleId, localeId));

    public static void DeleteAllTranslations(int articleId)
        => ActionInvoker<IArticleService>.InvokeAction(service => service.DeleteAllTranslations(articleId));

    public static async Task ResetStatisticsAsync(int articleId, CancellationToken cancellationToken = default)
        => await ActionInvoker<IArticleService>.InvokeActionAsync(service => service.ResetStatisticsAsync(articleId, cancellationToken));
}
