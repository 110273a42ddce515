using System.Threading.Tasks;
using Mimerex.API.SD;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Services.Implementation
{
    /// <summary>
    /// Wraps the static News API for news translation.
    /// </summary>
    public class NewsService : ServiceBase, INewsService
    {
        public NewsService(ILogger<NewsService> logger) : base(logger) { }

        /// <summary>
        /// Creates a translation for a specified news in a specified language. If such a translation already exists, it is updated with AI MlMs.Translate.ToLanguageAsync
        /// </summary>
        /// <param name="id">The identifier of the news to be translated</param>
        /// <param name="localeId">The identifier of the language into which the news is to be translated</param>
        public async Task TranslateToLanguageAsync(int id, int localeId)
        {
            // The method is awaited, so translation failures propagate to the caller.
            await News.TranslateToLanguageAsync(id, localeId);
        }
    }
}
