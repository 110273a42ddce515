/*
 * Sends news items by e-mail, translates them into the enabled languages and splits them into text
 * chunks for storage. Send resolves recipients from the news' sections and an optional
 * semicolon-separated list. It then groups them by locale and builds one localized mail per
 * locale, with plain and HTML bodies, embedded pictures and documents, sent as BCC in batches.
 * Translation sends the subject, text and HTML text to the translation service as a three-item
 * list and reads the results back by position before storing them as a translation. CanUserRead
 * caches the repository's answer under a key built from news, provider and person.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Model.Translations;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Resources;
using Mimerex.API.Common.Service;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Mimerex.API.AI.Utils;
using Mimerex.API.Utils;
using Mimerex.Global;
using Rebex.Mail;
using MailMessage = Rebex.Mail.MailMessage;

namespace Mimerex.API.SD.Service
{
    using News = Mimerex.API.Common.Model.Database.News;
    internal class NewsService : ServiceBase, INewsService
    {
        private INotificationHelperService notificationHelperService;
        private INewsRepository newsRepository;
        private IPropertyRepository propertyRepository;
        private ITranslationsService translationsService;
        private IActivationKeyService activationKeyService;
        private ILocalizationService localizationService;

        public NewsService(INotificationHelperService notificationHelperService, INewsRepository newsRepository, IPropertyRepository propertyRepository,
            ITranslationsService translationsService, IActivationKeyService activationKeyService, ILocalizationService localizationService)
        {
            this.notificationHelperService = notificationHelperService;
            this.newsRepository = newsRepository;
            this.propertyRepository = propertyRepository;
            this.translationsService = translationsService;
            this.activationKeyService = activationKeyService;
            this.localizationService = localizationService;
        }

        public News GetById(int id)
        {
            return newsRepository.Get(id);
        }

        /// <summary>
        /// The plain body is the news text, then the browser link, the automatic-sending notice
        /// and, for machine-translated news, a translation notice. These are appended in that order
        /// with no separators added here.
        /// </summary>
        private string BuildTextBody(NewsTranslationModel news, string newsLink)
        {
            string body = news.Text;
            body += Localization.OpenNewsInWebBrowser + ": " + newsLink;
            body += Localization.ThisMessageWasSentAutomaticallyMailboxNotConfigured;
            if (news.IsAutomaticallyTranslated)
                body += Localization.TextIsAutomaticallyTranslated;

            return body;
        }

        /// <summary>
        /// The HTML body is the news HTML, or the plain text converted to HTML when the HTML is
        /// empty. It is placed between the helper's head and end, with a grey footer holding the
        /// link and notices. All CRLF pairs are removed from the finished string.
        /// </summary>
        private string BuildHtmlBody(NewsTranslationModel news, string newsLink)
        {
            string body = news.HtmlText;
            // An empty HtmlText falls back to plain Text converted to HTML.
            if (string.IsNullOrEmpty(body))
                body = notificationHelperService.GetHtmlFriendly(news.Text);

            string html = notificationHelperService.GetClearHtmlHead();
            html += @"<div class=""msgbodyform"">" + (body?? notificationHelperService.GetHtmlFriendly(news.Text)) + "</div>";
            html += @"<br />";
            html += "<div style=\"color:#666666 !important;font-size:11pt !important;font-family:'Segoe UI' !important;\">";
            html += $"<a href=\"{newsLink}\">{Localization.OpenNewsInWebBrowser}</a><br />";
            html += Localization.ThisMessageWasSentAutomaticallyMailboxNotConfigured;
            if (news.IsAutomaticallyTranslated)
            {
                html += "<br />";
                html += Localization.TextIsAutomaticallyTranslated;
            }
            html += "</div>";
            html += notificationHelperService.GetHtmlEnd();
            html = html.Replace("\r\n", "");
            return html;
        }

        /// <summary>
        /// Recipients from the three sources are only appended here, so duplicates are possible.
        /// SendWithLocalization removes them per locale. When both flags are false and no specific
        /// recipients are given, the list is empty and no mail is sent.
        /// </summary>
        public void Send(int newsId, bool sendToRequesters, bool sendToSectionTeam, string specificRecipients)
        {
            var recipients = new List<string>();
            IEnumerable<int> sectionIds = newsRepository.GetSectionIds(newsId);
            if (sendToRequesters)
                recipients.AddRange(newsRepository.GetSectionRequesterEmails(sectionIds));
            if (sendToSectionTeam)
                recipients.AddRange(newsRepository.GetSectionTeamEmails(sectionIds));

            if (!string.IsNullOrEmpty(specificRecipients))
            {
                // Each semicolon-separated entry in display-name form, such as Name <address>, is
                // reduced to the text inside the angle brackets. Entries not in that form pass
                // through unchanged, including surrounding spaces.
                IEnumerable<string> specificAddresses = specificRecipients.Split(';').Select(r => Regex.Replace(r, ".+ <([^>]+)>", "$1"));
                recipients.AddRange(specificAddresses);
            }

            // The link is the configured web-app URL followed by /News/ and the id, for example id
            // 17 gives .../News/17.
            string newsLink = propertyRepository.WebAppUrl.Value + "/News/" + newsId;
            Send(newsId, recipients, newsLink);
        }

        /// <summary>
        /// The repository groups recipients by locale id, using the database locale as the default.
        /// One localized mail is sent for each group.
        /// </summary>
        public void Send(int newsId, List<string> recipients, string newsLink)
        {
            foreach (var localeRecipients in newsRepository.GetParticipantsEmailLocale(recipients, localizationService.GetDbLocaleId()))
            {
                SendWithLocalization(newsId, localeRecipients.Value, newsLink, localeRecipients.Key);
            }
        }

        /// <summary>
        /// Duplicates are removed within a locale group, and an empty group returns before any news
        /// is loaded. A missing standard sender address throws ArgumentNullException, but only
        /// after the message content has been built.
        /// </summary>
        private void SendWithLocalization(int newsId, List<string> recipients, string newsLink, int localeId)
        {
            recipients = recipients.Distinct().ToList();
            if (recipients.Count == 0)
                return;

            // The third argument is whether activation module 2494 is active. It is passed through
            // to the repository's localized lookup.
            NewsTranslationModel news = newsRepository.GetWithLocalization(newsId, localeId, activationKeyService.IsModuleActivated(2494));
            var mailMessage = new MailMessage { Subject = news.Subject };
            string textBody = BuildTextBody(news, newsLink);
            string htmlBody = BuildHtmlBody(news, newsLink);
            var attachments = new List<Common.Model.Attachment>();
            // Embedded pictures are moved out of the HTML into the attachments list, and the
            // rewritten HTML is used from here on.
            htmlBody = notificationHelperService.EncodeEmbeddedPictures(ref htmlBody, ref attachments);

            var docs = newsRepository.GetDocuments(newsId);
            // Only documents with content are attached. A null document list gives a null sequence
            // to the helper.
            notificationHelperService.AddContentToEmail(ref mailMessage, textBody, htmlBody, attachments, docs?.Where(s => s.oDocument != null));

            if (string.IsNullOrEmpty(propertyRepository.MimerexStandardSenderAddress.Value))
                throw new ArgumentNullException(nameof(propertyRepository.MimerexStandardSenderAddress));

            mailMessage.From = notificationHelperService.TryMailAddress(propertyRepository.MimerexStandardSenderAddress.Value, null);
            notificationHelperService.SendMailAsBccInBatches(mailMessage, recipients);
        }

        /// <summary>
        /// Every enabled language except the news' own locale is attempted, even after a failure.
        /// The result is false if any translation came back null, and true if none failed or there
        /// was nothing to translate.
        /// </summary>
        public bool Translate(int newsId)
        {
            IEnumerable<LanguageModel> languages = localizationService.GetEnabledLanguages();
            NewsModel news = newsRepository.GetLocalizationColumns(newsId);
            bool allTranslated = true;
            foreach (LanguageModel language in languages)
            {
                if (language.Id != news.LocaleId)
                {
                    NewsModel translatedNews = TranslateOneNews(news, language.Abbr);
                    if (!TranslateNewsToLanguage(translatedNews, language.Id))
                        allTranslated = false;
                }
            }

            return allTranslated;
        }

        /// <summary>
        /// This returns early when a usable translation already exists. The LCID is turned into a
        /// two-letter code for the translation service, for example locale 1031 gives "de".
        /// </summary>
        public bool TranslateToLanguage(int newsId, int localeId)
        {
            if (IsWholeNewsTranslated(newsId, localeId))
                return true;

            NewsModel translatedNews = TranslateOneNews(newsRepository.GetLocalizationColumns(newsId), new CultureInfo(localeId).TwoLetterISOLanguageName);
            return TranslateNewsToLanguage(translatedNews, localeId);
        }

        public async Task<bool> TranslateToLanguageAsync(int newsId, int localeId)
        {
            if (IsWholeNewsTranslated(newsId, localeId))
                return true;

            NewsModel translatedNews = await TranslateOneNewsAsync(newsRepository.GetLocalizationColumns(newsId), new CultureInfo(localeId).TwoLetterISOLanguageName);
            return TranslateNewsToLanguage(translatedNews, localeId);
        }

        /// <summary>
        /// A null model means the translation service failed, so nothing is stored.
        /// </summary>
        private bool TranslateNewsToLanguage(NewsModel news, int localeId)
        {
            if (news == null)
                return false;

            newsRepository.CreateTranslation(news, localeId);
            return true;
        }

        private NewsModel TranslateOneNews(NewsModel newsModel, string languageCode)
        {
            List<string> phrases = GetPhrasesForTranslation(newsModel);
            List<string> translatedPhrases = translationsService.Translate(phrases, languageCode);
            if (translatedPhrases == null)
                return null;

            return GetNewsFromPhrases(newsModel.NewsId, translatedPhrases);
        }

        private async Task<NewsModel> TranslateOneNewsAsync(NewsModel newsModel, string languageCode)
        {
            List<string> phrases = GetPhrasesForTranslation(newsModel);
            List<string> translatedPhrases = await translationsService.TranslateAsync(phrases, languageCode);
            if (translatedPhrases == null)
                return null;

            return GetNewsFromPhrases(newsModel.NewsId, translatedPhrases);
        }

        /// <summary>
        /// The order is fixed: subject at 0, text at 1, HTML at 2, and GetNewsFromPhrases reads the
        /// results back by the same positions. SetCount makes the list length 3 so the span can be
        /// filled by index. Null text or HTML becomes an empty string, while the subject is passed
        /// as it is.
        /// </summary>
        private List<string> GetPhrasesForTranslation(NewsModel model)
        {
            const int length = 3;
            var phrases = new List<string>(length);
            CollectionsMarshal.SetCount(phrases, length);
            var phrasesSpan = CollectionsMarshal.AsSpan(phrases);
            phrasesSpan[0] = model.Subject;
            phrasesSpan[1] = model.Text ?? string.Empty;
            phrasesSpan[2] = model.HtmlText ?? string.Empty;

            return phrases;
        }

        private NewsModel GetNewsFromPhrases(int id, List<string> translatedPhrases)
        {
            return new NewsModel
            {
                NewsId = id,
                Subject = translatedPhrases[0],
                Text = translatedPhrases[1],
                HtmlText = translatedPhrases[2]
            };
        }

        /// <summary>
        /// A translation counts as complete when it has a subject and at least one of text or HTML.
        /// A missing row counts as not translated.
        /// </summary>
        private bool IsWholeNewsTranslated(int newsId, int localeId)
        {
            NewsLoc newsLoc = newsRepository.GetNewsLoc(newsId, localeId);
            return newsLoc != null && !string.IsNullOrEmpty(newsLoc.Subject) && (!string.IsNullOrEmpty(newsLoc.Text) || !string.IsNullOrEmpty(newsLoc.HtmlText));
        }

        public void DeleteAllTranslations(int newsId)
        {
            newsRepository.DeleteAllTranslations(newsId);
        }


        /// <summary>
        /// HTML is stripped with a marker string when present, otherwise the plain text or an empty
        /// string is used. Line breaks become spaces, and the subject is prefixed on its own line
        /// before chunking.
        /// </summary>
        public IEnumerable<string> GetNewsChunks(int newsId)
        {
            Log.Trace("{NewsId}", newsId);
            News news = newsRepository.Get(newsId);
            string text = !string.IsNullOrEmpty(news.HtmlText) ? StringLib.StripHtml(news.HtmlText, "----Original message----") : news.Text ?? string.Empty;
            text = text.ReplaceLineEndings(" ");
            return ContentChunks.GetChunks(news.Subject + "\n" + text);
        }

        /// <summary>
        /// This is the same preparation as GetNewsChunks but with HtmlUtils.StripHtml. Chunks are
        /// numbered from 0 in the order produced and are stored before being returned.
        /// </summary>
        public IEnumerable<NewsChunk> CreateNewsChunks(int newsId)
        {
            Log.Trace("{NewsId}", newsId);
            News news = newsRepository.Get(newsId);
            string text = !string.IsNullOrEmpty(news.HtmlText) ? HtmlUtils.StripHtml(news.HtmlText) : news.Text ?? string.Empty;
            text = text.ReplaceLineEndings(" ");

            List<NewsChunk> chunks = ContentChunks.GetChunks(news.Subject + "\n" + text).Select((chunk, index) => new NewsChunk
            {
                NewsId = newsId,
                ChunkId = index,
                Content = chunk,
            }).ToList();

            newsRepository.CreateNewsChunks(chunks);
            return chunks;
        }

        public bool CanUserRead(int id, int? providerId, int userId)
        {
            Log.Trace("{Id} {ProviderId} {UserId}", id, providerId, userId);
            
            // The key uses 0 for a null provider, so null and 0 share a cache entry. The value 10
            // is passed to the cache helper unchanged.
            return CacheUtil.GetOrCreateCachedItem(NewsCanUserReadCacheId(id, providerId, userId), () => newsRepository.CanUserRead(id, providerId, userId), 10);
        }

        private static string NewsCanUserReadCacheId(int newsId, int? providerId, int personId)
        {
            return $"NewsCanUserRead_{newsId}_{providerId.GetValueOrDefault()}_{personId}";
        }
    }
}
