/*
 * Synchronous data access for localized content: reads articles, news and workbook models, creates
 * or updates localization records, and sets locale IDs on news and articles.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Translations;
using Mimerex.Service.Models.Common.Translations;
using System.Collections.Generic;

namespace Mimerex.Service.Repository.Interfaces
{
    public interface ITranslationRepository
    {
        /// <summary>
        /// The table and attribute names locate the localized value, while the record ID and locale
        /// ID are passed separately.
        /// </summary>
        void CreateLocalization(string tableParam, string attributeParam, int iRecordId, int iLocaleId, string localizationParam);
        /// <summary>
        /// The result is nullable, so a caller must handle a null locale ID.
        /// </summary>
        int? GetArticleLocLocaleId(int articleId, int localeId);
        IEnumerable<ArticleModel> GetArticles();
        IEnumerable<int> GetAllNewsId();
        IEnumerable<ConfigurationDataModel> GetWorkbookModels(ExportItem toTranslate, int localeId);
        void UpdateLocalization(string localizationParam, int localizationId);
        int? GetNewsLocLocaleId(int newsId, int localeId);
        IEnumerable<NewsModel> GetNewsLocalizationColumns();
        void UpdateNewsLocaleId(int newsId, int localeId);
        void UpdateArticleLocaleId(int articleId, int localeId);
    }
}
