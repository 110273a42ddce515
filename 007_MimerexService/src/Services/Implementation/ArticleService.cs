using Mimerex.API.SD;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace Mimerex.Service.Services.Implementation
{
    /// <summary>
    /// Wraps the static Article API behind IArticleService.
    /// </summary>
    public class ArticleService : ServiceBase, IArticleService
    {
        public ArticleService(ILogger<ArticleService> logger) : base(logger) { }

        /// <summary>
        /// Creates a translation for a specified article in a specified language. If such a translation already exists, it is updated with AI MlMs.Translate.ToLanguageAsync
        /// </summary>
        /// <param name="articleId">The identifier of the article to be translated</param>
        /// <param name="languageId">The identifier of the language into which the article is to be translated</param>
        public async Task TranslateToLanguageAsync(int articleId, int languageId)
        {
            // Awaited here, so any exception from the translation reaches the caller rather than
            // being lost in an unobserved task.
            await Article.TranslateToLanguageAsync(articleId, languageId);
        }
    }
}
