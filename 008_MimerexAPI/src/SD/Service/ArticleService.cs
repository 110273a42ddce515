/*
 * Translates an article into other languages and stores each result as a per-locale translation,
 * and also handles reader feedback, statistics reset, read-permission checks, text chunking and
 * article creation. The translation path has four steps: load the article from the repository,
 * pack its four text fields into a fixed-order phrase list, send that list to the translation
 * service, and rebuild an ArticleModel from the returned list by position. CreateTranslation then
 * stores the rebuilt model. The sync and async variants share every step except the call to the
 * translation service. All data access goes through the article repository.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.SD.Model;
using Mimerex.API.Common.Model.Article;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.SD.Repository;
using Mimerex.API.Utils;
using System.Globalization;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Service.Interfaces;

namespace Mimerex.API.SD.Service
{
	internal class ArticleService : ServiceBase, IArticleService
	{
		private readonly IArticleRepository _articleRepository;
		private readonly ITranslationsService _translationsService;
		private readonly ILocalizationService _localizationService;
		private readonly ICurrentPersonService _currentPersonService;

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="articleRepository"></param>
		/// <param name="translationsService"></param>
		/// <param name="localizationService"></param>
		/// <param name="currentPersonService"></param>
		public ArticleService(IArticleRepository articleRepository, ITranslationsService translationsService, ILocalizationService localizationService, ICurrentPersonService currentPersonService)
		{
			_articleRepository = articleRepository;
			_translationsService = translationsService;
			_localizationService = localizationService;
			_currentPersonService = currentPersonService;
		}

		/// <summary>
		/// Translates into every enabled language except the article's own locale. A failed
		/// language does not stop the rest; the method only returns false at the end. Example:
		/// enabled languages en, de and cs with the article in en gives two translation calls. If
		/// de comes back null, cs is still stored and the result is false. An empty language list
		/// returns true.
		/// </summary>
		public bool Translate(int id)
		{
			var enabledLanguages = _localizationService.GetEnabledLanguages();
			var article = _articleRepository.GetArticle(id);

			bool allOk = true;
			foreach (var language in enabledLanguages)
			{
				// Skips the source language, so the article is never translated into itself.
				if (article.LocaleId != language.Id)
				{
					ArticleModel translatedArticle = TranslateOneArticle(article, language.Abbr);
					if (!ProcessTranslationToLanguage(translatedArticle, language.Id))
						allOk = false;
				}
			}
			return allOk;
		}

		/// <summary>
		/// Skips the translation call when a complete translation already exists. localeId is used
		/// as a Windows LCID to get the two-letter code the translation service expects, for
		/// example 1031 becomes "de".
		/// </summary>
		public bool TranslateToLanguage(int articleId, int localeId)
		{
			if (IsWholeArticleTranslated(articleId, localeId))
				return true;

			var translatedArticle = TranslateOneArticle(_articleRepository.GetArticle(articleId), new CultureInfo(localeId).TwoLetterISOLanguageName);
			return ProcessTranslationToLanguage(translatedArticle, localeId);
		}

		/// <summary>
		/// Only the translation call is awaited. The completeness check, the article read and the
		/// final store stay synchronous.
		/// </summary>
		public async Task<bool> TranslateToLanguageAsync(int articleId, int localeId)
		{
			if (IsWholeArticleTranslated(articleId, localeId))
				return true;

			var translatedArticle = await TranslateOneArticleAsync(_articleRepository.GetArticle(articleId), new CultureInfo(localeId).TwoLetterISOLanguageName);
			return ProcessTranslationToLanguage(translatedArticle, localeId);
		}

		/// <summary>
		/// A null model means the translation service returned nothing, so nothing is stored and
		/// false is reported.
		/// </summary>
		private bool ProcessTranslationToLanguage(ArticleModel article, int localeId)
		{
			if (article == null)
				return false;

			_articleRepository.CreateTranslation(article, localeId);
			return true;
		}

		/// <summary>
		/// A translation counts as complete when the loc row exists, Name and Annotation are
		/// non-empty, and at least one of Text or HtmlText is non-empty. Example: Name and
		/// Annotation set, Text empty and HtmlText set gives true.
		/// </summary>
		private bool IsWholeArticleTranslated(int articleId, int localeId)
		{
			ArticleLoc loc = _articleRepository.GetArticleLoc(articleId, localeId);
			return loc != null &&
				!string.IsNullOrEmpty(loc.Name) &&
				!string.IsNullOrEmpty(loc.Annotation) &&
				(!string.IsNullOrEmpty(loc.Text) || !string.IsNullOrEmpty(loc.HtmlText));
		}

		private ArticleModel TranslateOneArticle(ArticleModel model, string languageCode)
		{
			// The list always has four entries, and GetArticleFromPhrases reads the service result
			// by index 0 to 3. The service must therefore return the phrases in the same order and
			// count.
			var phrasesForTranslation = GetPhrasesForTranslation(model);
			List<string> translatedPhrases = _translationsService.Translate(phrasesForTranslation, languageCode);
			if (translatedPhrases == null)
				return null;

			return GetArticleFromPhrases(model.iArticleId, translatedPhrases, model);
		}

		private async Task<ArticleModel> TranslateOneArticleAsync(ArticleModel model, string languageCode)
		{
			var phrasesForTranslation = GetPhrasesForTranslation(model);
			List<string> translatedPhrases = await _translationsService.TranslateAsync(phrasesForTranslation, languageCode);
			if (translatedPhrases == null)
				return null;

			return GetArticleFromPhrases(model.iArticleId, translatedPhrases, model);
		}

		/// <summary>
		/// Positions are fixed: 0 title, 1 plain body, 2 annotation, 3 HTML body. Null fields
		/// become "" so that every index exists for the translation service.
		/// </summary>
		private List<string> GetPhrasesForTranslation(ArticleModel model)
		{
			return new List<string>(4) {
			model.sArticle ?? "",
			model.mArticle ?? "",
			model.mArticleAnnotation ?? "",
			model.HtmlArticle ?? ""
		};
		}

		/// <summary>
		/// An empty-string original is still copied from the translation; only a null original
		/// stays null. The returned model carries just the id and these four fields.
		/// </summary>
		private ArticleModel GetArticleFromPhrases(int id, List<string> translatedPhrases, ArticleModel originalArticle)
		{
			// Note: copy subject & body only when not null in original
			return new ArticleModel()
			{
				iArticleId = id,
				sArticle = originalArticle.sArticle == null ? null : translatedPhrases[0],
				mArticle = originalArticle.mArticle == null ? null : translatedPhrases[1],
				mArticleAnnotation = originalArticle.mArticleAnnotation == null ? null : translatedPhrases[2],
				HtmlArticle = originalArticle.HtmlArticle == null ? null : translatedPhrases[3]
			};
		}

		public void DeleteAllTranslations(int articleId)
		{
			_articleRepository.DeleteAllTranslations(articleId);
		}

		/// <summary>
		/// Sets a feedback to the article.
		/// </summary>
		/// <param name="articleId"></param>
		/// <param name="personId"></param>
		/// <param name="rating"></param>
		/// <param name="cancellationToken"></param>
		public async Task FeedbackAsync(int articleId, int personId, bool? rating = null, CancellationToken cancellationToken = default)
		{
			Log.Trace("{ArticleId} {PersonId} {Rating}", articleId, personId, rating);

			var articleFeedback = new KnowledgeFeedback()
			{
				KnowledgeId = articleId,
				PersonId = personId,
				Rating = rating
			};

			// Without an existing row, feedback is inserted even when rating is null. An existing
			// row is only updated for a non-null rating, so a null rating never clears an earlier
			// vote.
			var existingFeedback = await _articleRepository.GetFeedbackAsync(articleId, personId, cancellationToken);
			if (existingFeedback == null)
				await _articleRepository.InsertFeedbackAsync(articleFeedback, cancellationToken);
			else if (rating != null)
				await _articleRepository.UpdateFeedbackAsync(articleFeedback, cancellationToken);
		}

		/// <summary>
		/// Reset all statistical data for <paramref name="articleId"/>.
		/// </summary>
		/// <param name="articleId"></param>
		/// <param name="cancellationToken"></param>
		public async Task ResetStatisticsAsync(int articleId, CancellationToken cancellationToken)
		{
			Log.Trace("{ArticleId}", articleId);

			await _articleRepository.ResetStatisticsAsync(articleId, cancellationToken);
		}

		/// <summary>
		/// Is person with <paramref name="personId"/> allowed to read article <paramref name="articleId"/>.
		/// </summary>
		/// <param name="articleId"></param>
		/// <param name="personId"></param>
		/// <param name="cancellationToken"></param>
		/// <returns></returns>
		public async Task<bool> CanReadAsync(int articleId, int? personId, CancellationToken cancellationToken = default)
		{
			Log.Trace("{ArticleId} {PersonId}", articleId, personId);

			// A missing personId falls back to the person of the current request.
			personId = personId ?? _currentPersonService.Get().iPersonId;
			return await _articleRepository.CanReadAsync(articleId, personId, cancellationToken);
		}

		/// <summary>
		/// Get chunks from an article's text.
		/// </summary>
		/// <param name="articleId"></param>
		/// <returns></returns>
		public IEnumerable<string> GetArticleChunks(int articleId)
		{
			Log.Trace("{ArticleId}", articleId);

			var article = _articleRepository.GetArticle(articleId);
			// HTML text wins when present and is stripped of tags. Otherwise the plain text is
			// used, or "" when that is null too.
			var text = string.IsNullOrEmpty(article.HtmlArticle) ? article.mArticle ?? "" : HtmlUtils.StripHtml(article.HtmlArticle!);
			// Line breaks inside the body become spaces. The only newlines passed to the chunker
			// are then the two separators between title, annotation and body.
			text = text.ReplaceLineEndings(" ");

			// A null title or annotation interpolates as an empty string, leaving an empty line
			// before the body.
			return AI.Utils.ContentChunks.GetChunks($"{article.sArticle}\n{article.mArticleAnnotation}\n{text}");
		}

		/// <summary>
		/// Delete all chunks associated with this article
		/// </summary>
		/// <param name="articleId"></param>
		public void DeleteArticleChunks(int articleId)
		{
			Log.Trace("{ArticleId}", articleId);

			_articleRepository.DeleteArticleChunks(articleId);
		}
	
		/// <summary>
		/// Stores the article by the given author and assigns it to the given services. The
		/// article's attachments, DisplayToRequesters and DisplayOrder have no place in tArticle and
		/// are not stored.
		/// </summary>
		public async Task<int> CreateAsync(CreateArticle article, int personId, CancellationToken cancellationToken)
		{
			Log.Trace("{Title} {PersonId}", article.Title, personId);

			// When TextWithAttachmentsModel is null, both bodies are stored as null. The creation
			// time is stored in UTC and the given person is recorded as author.
			var articleId = await _articleRepository.CreateAsync(new tArticle
			{
				sArticle = article.Title,
				mArticleAnnotation = article.Annotation,
				HtmlArticle = article.TextWithAttachmentsModel?.HtmlText,
				mArticle = article.TextWithAttachmentsModel?.Plaintext,
				liArticleAuthorPersonId = personId,
				dArticleCreated = DateTime.UtcNow
			}, cancellationToken);
			// Service assignment needs the id returned by the insert, so it must run after
			// CreateAsync.
			await _articleRepository.AssignArticleToServicesAsync(articleId, article.AssignedServices, cancellationToken);
			return articleId;
		}
}
}
