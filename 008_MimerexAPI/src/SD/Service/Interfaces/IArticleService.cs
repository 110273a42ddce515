using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.SD.Service.Interfaces
{
    /// <summary>
    /// Articles with translations, feedback, access checks, statistics and text chunks.
    /// </summary>
    public interface IArticleService
    {
        void DeleteAllTranslations(int articleId);
        /// <summary>
        /// Returns whether translation succeeded; TranslateToLanguage limits it to one locale.
        /// </summary>
        bool Translate(int id);
        bool TranslateToLanguage(int articleId, int localeId);
        Task<bool> TranslateToLanguageAsync(int articleId, int localeId);

        /// <summary>
        /// rating is optional, so feedback can be recorded without a rating.
        /// </summary>
        Task FeedbackAsync(int articleId, int personId, bool? rating = null, CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Determines whether the specified user has permission to access the article.
        /// </summary>
        /// <param name="articleId">The unique identifier of the article.</param>
        /// <param name="personId">The identifier of the user requesting access.</param>
        /// <param name="cancellationToken">A token to observe for cancellation requests.</param>
        /// <returns>
        /// <see langword="true"/> if access to the article is permitted; otherwise, <see langword="false"/>.
        /// </returns>
        Task<bool> CanReadAsync(int articleId, int? personId, CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Resets statistics for the specified article.
        /// </summary>
        /// <param name="articleId">The identifier of the article.</param>
        /// <param name="cancellationToken">Token to observe for cancellation requests.</param>
        Task ResetStatisticsAsync(int articleId, CancellationToken cancellationToken);
        
        /// <summary>
        /// Pairs with GetArticleChunks; removes stored chunks so they can be rebuilt after edits.
        /// </summary>
        void DeleteArticleChunks(int articleId);
        
        IEnumerable<string> GetArticleChunks(int articleId);
        
        /// <summary>
        /// Returns the new article's id.
        /// </summary>
        Task<int> CreateAsync(CreateArticle article, int personId, CancellationToken cancellationToken);
    }
}
