/*
 * Runs automatic content translation in a fixed order: news posts, knowledge base articles, then
 * configuration data built from an export list. TranslateAsync drives the sequence and stops early
 * if the news or article stage reports rejected translation secrets. Each news post or article
 * without a locale first has its language detected and stored. It is then translated into each
 * enabled language that is neither its own nor already localized. Configuration values are grouped
 * by locale, sent in batches of 100, and saved as new or updated localizations after line-ending
 * normalization and truncation. Every detection or translation call is first checked against a
 * daily character budget.
 */
using Mimerex.API.Common.Exceptions;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.ExternalServices;
using Mimerex.API.Common.Model.Translations;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.Service.Models.Common.Translations;
using Mimerex.Service.Repository.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ITranslationsService = Mimerex.Service.Services.Interfaces.ITranslationsService;

namespace Mimerex.Service.Services
{
    public class TranslationsService : ServiceBase, ITranslationsService
    {
        private readonly ITranslationRepository translationsRepository;
        private readonly IPropertyService propertyService;
        private readonly ILocalizationService localizationService;
        private readonly INewsService newsService;
        private readonly ITranslationService translationService;
        private readonly IArticleService articleService;
        private readonly IExternalServiceService externalServiceService;

        /// <summary>
        /// Set once the budget warning has been logged, so that warning appears at most once per
        /// instance; nothing in this class resets it.
        /// </summary>
        private bool isTranslationLimitExceededLogged;

        /// <summary>
        /// Seconds to wait after the service reports overload before moving on to the next item or
        /// batch; the item that hit the overload is not retried.
        /// </summary>
        private const int DelayWindowSeconds = 60;

        public TranslationsService(ILogger<TranslationsService> logger,
            ITranslationRepository translationsRepository,
            IPropertyService propertyService, 
            ILocalizationService localizationService,
            INewsService newsService,
            ITranslationService translationService,
            IArticleService articleService,
            IExternalServiceService externalServiceService) : base(logger)
        {
            this.translationsRepository = translationsRepository;
            this.propertyService = propertyService;
            this.localizationService = localizationService;
            this.newsService = newsService;
            this.translationService = translationService;
            this.articleService = articleService;
            this.externalServiceService = externalServiceService;

            this.isTranslationLimitExceededLogged = false;
        }

        /// <summary>
        /// Main translation method of TranslationsService
        /// </summary>
        public async Task TranslateAsync(CancellationToken cancellationToken)
        {
            logger.LogTrace("Automatic content translation started");

            // Fetched once and shared by the news and article stages; the configuration stage
            // takes its target locales from the data itself instead.
            var languages = localizationService.GetEnabledLanguages();

            // A false result means the translation secrets were rejected, and later stages would
            // fail the same way, so the run ends here; the configuration stage stops itself on the
            // same condition.
            if (!await TranslateNewsAsync(languages, cancellationToken))
            {
                logger.LogTrace("Automatic content translation ended");
                return;
            }
            if (!await TranslateKnowledgebaseAsync(languages, cancellationToken))
            {
                logger.LogTrace("Automatic content translation ended");
                return;
            }
            await TranslateWorkbookAsync(cancellationToken);

            logger.LogTrace("Automatic content translation ended");
        }

        /// <summary>
        /// Adds the proposed length to today's TextLength counter for automatic translation and
        /// blocks only when the sum is strictly greater than the daily maximum. With a counter of
        /// 9,900 and a maximum of 10,000, 100 characters pass and 101 are blocked. It only reads
        /// the counter and never increments it.
        /// </summary>
        private bool WouldTranslationLimitExceeded(int textLenght)
        {
            var wouldLimitBeExceeded = (externalServiceService.GetTodayValue(ExternalServiceType.AutomaticContentTranslation, "TextLength") + textLenght) > propertyService.AutomaticContentTranslationMaxCharsPerDay;
            if (wouldLimitBeExceeded && !isTranslationLimitExceededLogged)
            {
                logger.LogWarning("Translation limit would be exceeded.");
                isTranslationLimitExceededLogged = true;
            }
            return wouldLimitBeExceeded;
        }

        #region TranslateNews

        /// <summary>
        /// Returns false only when the secrets are rejected; any other failure is logged for that
        /// post and the loop continues with the next one.
        /// </summary>
        private async Task<bool> TranslateNewsAsync(IEnumerable<LanguageModel> languages, CancellationToken cancellationToken)
        {
            logger.LogTrace("Start translating news");

            IEnumerable<NewsModel> newsToTranslate = translationsRepository.GetNewsLocalizationColumns();

            foreach (var currentNews in newsToTranslate)
            {
                try
                {
                    if (currentNews == null) continue;

                    // Detection sees only Subject and Text joined by a space, so its budget check
                    // is smaller than the per-language check below, which also counts HtmlText.
                    string source = currentNews.Subject + " " + currentNews.Text;
                    // If the budget blocks detection, LocaleId stays empty and the language loop
                    // still runs; IsNeedToTranlateNews then relies only on stored localizations.
                    if (!currentNews.LocaleId.HasValue && !WouldTranslationLimitExceeded(source.Length))
                    {
                        var localeId = translationService.DetectLanguage(source);
                        // Set in memory as well, so the language loop below skips the newly
                        // detected language in the same pass.
                        currentNews.LocaleId = localeId;
                        translationsRepository.UpdateNewsLocaleId(currentNews.NewsId, localeId);
                    }

                    foreach (var language in languages)
                    {
                        // Budget is checked per target language because each language is a
                        // separate translation call. With a 20-character Subject, 200-character
                        // Text and 500-character HtmlText, each language needs 720 characters of
                        // headroom.
                        if (!IsNeedToTranlateNews(currentNews, language.Id) || WouldTranslationLimitExceeded(NewsCharactersToTranslate(currentNews))) continue;
                        await newsService.TranslateToLanguageAsync(currentNews.NewsId, language.Id);
                    }
                }
                catch (TranslationServiceOverloadedException ex)
                {
                    logger.LogWarning(ex, "Translation service is currently overloaded.");
                    // The delay honours cancellation; a cancelled token throws from inside this
                    // catch block, which ends the whole run rather than reaching the catches
                    // below.
                    await Task.Delay(TimeSpan.FromSeconds(DelayWindowSeconds), cancellationToken);
                }
                catch (TranslationsQuotaExceededException ex)
                {
                    // Only logged; the loop goes on, and the budget checks for later posts still
                    // apply.
                    logger.LogWarning(ex, "Translation daily quota was exceeded.");
                }
                catch (TranslationsSecretsInvalidException ex)
                {
                    logger.LogWarning(ex, "Incorrect translation key or location secrets.");
                    logger.LogTrace("End translating news");
                    return false;
                }
                catch (System.Globalization.CultureNotFoundException ex)
                {
                    logger.LogWarning(ex, "Could not detect language for news post with ID {newsId}.", currentNews.NewsId);
                }
                catch (Exception ex)
                {
                    logger.LogWarning(ex, "Error from translation service for news post with ID {newsId}.", currentNews.NewsId);
                }
            }

            logger.LogTrace("End translating news");
            return true;
        }

        /// <summary>
        /// The lengths of Subject, Text and HtmlText are summed; a null field counts as 0.
        /// </summary>
        private int NewsCharactersToTranslate(NewsModel model)
        {
            return (model.Subject?.Length ?? 0) + (model.Text?.Length ?? 0) + (model.HtmlText?.Length ?? 0);
        }

        /// <summary>
        /// Returns false when the target is the post's own language. Otherwise it asks the
        /// repository for the locale of the stored localization for this post and language.
        /// Translation is still needed unless that locale equals the target.
        /// </summary>
        private bool IsNeedToTranlateNews(NewsModel newsModel, int languageId)
        {
            if (newsModel.LocaleId.HasValue && languageId == newsModel.LocaleId.Value) return false;

            var newsLocLocaleId = translationsRepository.GetNewsLocLocaleId(newsModel.NewsId, languageId);
            return languageId != newsLocLocaleId;
        }

        #endregion

        #region TranslateKnowledgebase

        /// <summary>
        /// Same flow as the news stage, applied to knowledge base articles and their localizations.
        /// </summary>
        private async Task<bool> TranslateKnowledgebaseAsync(IEnumerable<LanguageModel> languages, CancellationToken cancellationToken)
        {
            logger.LogTrace("Start translating knowledge base");

            IEnumerable<ArticleModel> articlesToTranslate = translationsRepository.GetArticles();

            foreach (var article in articlesToTranslate)
            {
                try
                {
                    if (article == null) continue;

                    // Unlike news, detection here includes HtmlArticle, so its length is the four
                    // field lengths plus the three separating spaces.
                    string source = $"{article.sArticle} {article.mArticle} {article.mArticleAnnotation} {article.HtmlArticle}";
                    if (!article.LocaleId.HasValue && !WouldTranslationLimitExceeded(source.Length))
                    {
                        var localeId = translationService.DetectLanguage(source);
                        article.LocaleId = localeId;
                        translationsRepository.UpdateArticleLocaleId(article.iArticleId, localeId);
                    }

                    foreach (var language in languages)
                    {
                        // Per-language cost sums all four fields, matching
                        // ArticleCharactersToTranslate.
                        if (!IsNeedToTranlateArticle(article, language.Id) || WouldTranslationLimitExceeded(ArticleCharactersToTranslate(article))) continue;
                        await articleService.TranslateToLanguageAsync(article.iArticleId, language.Id);
                    }
                }
                catch (TranslationServiceOverloadedException ex)
                {
                    logger.LogWarning(ex, "Translation service is currently overloaded.");
                    await Task.Delay(TimeSpan.FromSeconds(DelayWindowSeconds), cancellationToken);
                }
                catch (TranslationsQuotaExceededException ex)
                {
                    logger.LogWarning(ex, "Translation daily quota was exceeded.");
                }
                catch (TranslationsSecretsInvalidException ex)
                {
                    logger.LogWarning(ex, "Incorrect translation key or location secrets.");
                    logger.LogTrace("End translating knowledge base");
                    return false;
                }
                catch (System.Globalization.CultureNotFoundException ex)
                {
                    logger.LogWarning(ex, "Could not detect language for article with ID {articleId}.", article.iArticleId);
                }
                catch (Exception ex)
                {
                    logger.LogWarning(ex, "Error from translation service for article with ID {articleId}.", article.iArticleId);
                }
            }

            logger.LogTrace("End translating knowledge base");
            return true;
        }

        /// <summary>
        /// The lengths of sArticle, mArticle, mArticleAnnotation and HtmlArticle are summed; a
        /// null field counts as 0.
        /// </summary>
        private int ArticleCharactersToTranslate(ArticleModel model)
        {
            return (model.sArticle?.Length ?? 0) + (model.mArticle?.Length ?? 0) + (model.mArticleAnnotation?.Length ?? 0) + (model.HtmlArticle?.Length ?? 0);
        }

        private bool IsNeedToTranlateArticle(ArticleModel articleModel, int languageId)
        {
            if (articleModel.LocaleId.HasValue && languageId == articleModel.LocaleId.Value) return false;

            // Holds the article's localization locale, despite the variable's name.
            var newsLocLocaleId = translationsRepository.GetArticleLocLocaleId(articleModel.iArticleId, languageId);
            return languageId != newsLocLocaleId;
        }

        #endregion

        #region TranslateConfigurationData

        /// <summary>
        /// Collects configuration rows for every entry of a new ExportList, then translates them
        /// all in one pass.
        /// </summary>
        private async Task TranslateWorkbookAsync(CancellationToken cancellationToken)
        {
            logger.LogTrace("Start translating configuration data");

            var dataToTranslate = new List<ConfigurationDataModel>();
            var exportListModel = new ExportList();

            // The database locale is passed to the repository for each source when selecting the
            // rows to translate.
            int dbLocaleId = await localizationService.GetDbLocaleIdAsync(cancellationToken);

            foreach (var toTranslate in exportListModel.Values)
            {
                var workbookModels = translationsRepository.GetWorkbookModels(toTranslate, dbLocaleId);
                // Each row keeps its source's column limit so SaveBatch can truncate translations
                // to fit.
                workbookModels.ForEach(w => w.MaxLenght = toTranslate.MaxColumnLenght);
                dataToTranslate.AddRange(workbookModels);
            }

            await TranslateItemsAsync(dataToTranslate, cancellationToken);

            logger.LogTrace("End translating configuration data");
        }

        /// <summary>
        /// Groups rows by LocaleId and sends them in batches. A false result from any batch stops
        /// all remaining batches and locales, not only the current one.
        /// </summary>
        private async Task TranslateItemsAsync(List<ConfigurationDataModel> dataToTranslate, CancellationToken cancellationToken)
        {
            if (dataToTranslate.Count == 0) return;

            // Filtered after the count check, so a list with only empty values passes that check
            // and simply produces no batches.
            dataToTranslate = dataToTranslate.Where(x => !string.IsNullOrEmpty(x.Value)).ToList();

            var localeIds = dataToTranslate.Select(x => x.LocaleId).Distinct().ToList();

            int batchSize = 100;

            foreach (var lcid in localeIds)
            {
                var toTranslate = dataToTranslate.Where(x => x.LocaleId == lcid).ToList();
                // Built once per locale group; its two-letter language name is what each batch is
                // translated with.
                var cultureInfo = new CultureInfo(lcid);
                if (toTranslate.Count != 0)
                {
                    // With 250 rows for one locale, batches start at 0, 100 and 200 and hold 100,
                    // 100 and 50 rows.
                    for (int i = 0; i < toTranslate.Count; i += batchSize)
                    {
                        var batch = toTranslate.Skip(i).Take(batchSize).ToList();

                        if (batch is not null && !await TranslateBatchCanContinueAsync(batch, cultureInfo, cancellationToken)){
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true to let the caller continue, even when the batch is skipped for budget
        /// reasons, since later and smaller batches may still fit. Returns false only when the
        /// secrets are rejected.
        /// </summary>
        private async Task<bool> TranslateBatchCanContinueAsync(List<ConfigurationDataModel> batch, CultureInfo cultureInfo, CancellationToken cancellationToken)
        {
            // Null values become empty strings, so they count as zero characters and keep their
            // positions aligned with the batch.
            var textBatch = batch.Select(b => b.Value ?? string.Empty).ToList();
            if (WouldTranslationLimitExceeded(textBatch.Sum(p => p?.Length ?? 0)))
            {
                return true;
            }

            try
            {
                // The call covers the whole batch, so one failure loses every translation in it.
                var translatedBatch = await translationService.TranslateAsync(textBatch, cultureInfo.TwoLetterISOLanguageName);
                // Results are matched to rows by position. If fewer translations come back, the
                // trailing rows keep no Translation and SaveBatch skips them.
                for (int j = 0; j < translatedBatch.Count; j++)
                {
                    batch.ElementAt(j).Translation = translatedBatch[j];
                }

                // Reached only when the call succeeded; on any caught exception nothing from this
                // batch is saved.
                SaveBatch(batch);
            }
            catch (TranslationServiceOverloadedException ex)
            {
                logger.LogWarning(ex, "Translation service is currently overloaded.");
                // After the wait the method still returns true, so the next batch proceeds and
                // this one is not retried.
                await Task.Delay(TimeSpan.FromSeconds(DelayWindowSeconds), cancellationToken);
            }
            catch (TranslationsQuotaExceededException ex)
            {
                logger.LogWarning(ex, "Translation daily quota was exceeded.");
            }
            catch (TranslationsSecretsInvalidException ex)
            {
                logger.LogWarning(ex, "Incorrect translation key or location secrets.");
                return false;
            }
            catch (Exception ex)
            {
                // Each row is identified by its record id, table and attribute so a failed batch
                // can be traced.
                var batchToLog = string.Join(", ", batch.Select(b => $"{b.RecordId} {b.Table} {b.Attribute}"));
                logger.LogWarning(ex, "Error from translation service when translating {batchInfoToLog}", batchToLog);
            }

            return true;
        }

        /// <summary>
        /// Rows with no translation are skipped. NeedsUpdate decides between updating an existing
        /// localization by its LocalizationId and creating a new one.
        /// </summary>
        private void SaveBatch(List<ConfigurationDataModel> batch)
        {
            foreach (var localizationToSave in batch.Where(d => !string.IsNullOrEmpty(d.Translation)))
            {
                var localization = new LocalizationModel
                {
                    sTable = localizationToSave.Table,
                    iRecordId = localizationToSave.RecordId,
                    sAttribute = localizationToSave.Attribute,
                    sValue = localizationToSave.Value,
                    iLocaleId = localizationToSave.LocaleId,
                    mLocalization = localizationToSave.Translation,
                    MaxLenght = localizationToSave.MaxLenght,
                };

                // Collapsing CRLF to LF first keeps existing CRLF pairs from becoming CR CR LF on
                // expansion. For example, "a\r\nb\nc" becomes "a\nb\nc" and then "a\r\nb\r\nc".
                localization.sValue = localization.sValue?.Replace("\r\n", "\n").Replace("\n", "\r\n");
                localization.mLocalization = localization.mLocalization?.Replace("\r\n", "\n").Replace("\n", "\r\n");

                // Runs after normalization because expanding LF to CRLF can push the text over the
                // column limit.
                TruncateTranslations(localization);

                if (localizationToSave.NeedsUpdate)
                {
                    // An update writes only the translated text to the existing localization.
                    translationsRepository.UpdateLocalization(localization.mLocalization, localizationToSave.LocalizationId);
                }
                else
                {
                    translationsRepository.CreateLocalization(localization.sTable, localization.sAttribute, localization.iRecordId, localization.iLocaleId, localization.mLocalization);
                }

            }
        }

        /// <summary>
        /// A text longer than MaxLenght is cut so that the result, ellipsis included, is exactly
        /// MaxLenght long. With a limit of 10 and 15 characters, the first 7 are kept and "..." is
        /// added. The slice needs MaxLenght of at least 3; a smaller value gives a negative range
        /// end and throws.
        /// </summary>
        private void TruncateTranslations(LocalizationModel localization)
        {
            if (localization.mLocalization is null) return;

            if (localization.mLocalization.Length <= localization.MaxLenght) return;

            localization.mLocalization = localization.mLocalization[..(localization.MaxLenght - 3)];
            localization.mLocalization += "...";
        }

        #endregion
    }
}
