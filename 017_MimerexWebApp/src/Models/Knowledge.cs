/*
 * Reads, translates, saves and soft-deletes knowledge base articles with Dapper, and every query
 * runs on a ConnectionScope's connection with its transaction. GetArticle selects one article with
 * translated columns from ArticleLoc and feedback totals, loads its attachments, may pass the
 * model to Translate, and then rewrites the HTML for reading or for editing. Execute saves an edit
 * in one transaction: it deletes chosen attachments, inserts a row for a new article, cleans and
 * wraps the HTML, stores images and attachments from the temporary upload store and replaces
 * section links. After commit it clears translations of an existing article and notifies the AI
 * assistant.
 */
using Mimerex.API.Common;
using Mimerex.API.Resources;
using Mimerex.API.SD;
using Mimerex.API.Utils;
using Mimerex.Global;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Interfaces;
using Dapper;
using Dapper.Contrib.Extensions;
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using Mimerex.API.Common.Exceptions;
using static Mimerex.WebApp.Models.Database.tAct;
using static Mimerex.API.Common.Model.Database.tAct;
using Localization = Mimerex.WebApp.Resources.Localization;

namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// Article row from tArticle plus the state that the view and edit forms carry. Knowledge-only
    /// properties are not written to tArticle, because Execute updates the row cast to tArticle.
    /// </summary>
    public class Knowledge : tArticle
    {
        /// <summary>
        /// After PrepareHtmlArticle runs, this holds only the files that were not inserted into the
        /// article text.
        /// </summary>
        public IList<tDocument> KnowledgeAttachments { get; set; }

        [Display(Name = "Attachments", ResourceType = typeof(Localization))]
        public AttachmentsModel Attachments { get; set; }
        /// <summary>
        /// Excluded from Dapper.Contrib writes. It holds display text such as the first item
        /// returned by GetAttachedToServices.
        /// </summary>
        [Ignore]
        public string AttachedToServices { get; set; }
        /// <summary>
        /// Comma-separated section ids read by UpdateArticleHdSection. Null leaves the stored links
        /// untouched, and an entry of -1 is skipped.
        /// </summary>
        public string AttachedToServicesIds { get; set; }  //to store ids to dropDownList
        /// <summary>
        /// Key of the temporary document store that holds inline images while the article is
        /// edited. Each new instance gets a fresh Guid.
        /// </summary>
        public Guid UniqueUploadId { get; set; }
        /// <summary>
        /// Comma-separated document ids to delete on save. Entries that don't parse as integers are
        /// ignored.
        /// </summary>
        public string AttachmentsToDelete { get; set; }
        public bool IsAutomaticallyTranslated { get; set; }

        public string Url { get; set; }
        public bool IsExternal { get; set; }

        /// <summary>
        /// The current person's own rating, taken from their KnowledgeFeedback row. It is null when
        /// that person has no row.
        /// </summary>
        public bool? Rating { get; set; }
        public bool InsertIntoActModal { get; set; }

        /// <summary>
        /// Percentage of positive ratings from GetFeedbackJoin. It is null when the article has no
        /// non-null ratings.
        /// </summary>
        public int? FeedbackScore { get; set; }
        public double FeedbackPositiveCount { get; set; }
        public double FeedbackNegativeCount { get; set; }
        /// <summary>
        /// Counts every feedback row for the article, including rows without a rating.
        /// </summary>
        public double ViewCount { get; set; }
        public bool Popup { get; set; }
        public bool isPopup;

        /// <summary>
        /// True when the current person holds any role in any section or is an exceptional solver
        /// for any section.
        /// </summary>
        public bool ShowAttachedToService() {
            return PersonPrincipal.CurrentPerson.HaveAnySectionAnyRole() || PersonPrincipal.CurrentPerson.IsAnySectionExceptionalSolver();
        }

        public bool ShowErrorMessageForServices { get; set; }
        public string? errorMessage { get; set; }
        /// <summary>
        /// Set to false by GetArticle when translation fails because the text is too long or the
        /// daily quota is used up.
        /// </summary>
        public bool canTranslate = true;

        public Knowledge()
        {
            Attachments = new AttachmentsModel();
            UniqueUploadId = Guid.NewGuid();
            Popup = false;
            ShowErrorMessageForServices = false;
        }

        /// <summary>
        /// Loads one article for the current person. When translate is true and translations are
        /// enabled, the SQL takes localized columns and Translate then completes the work. editMode
        /// picks which HTML preparation runs.
        /// </summary>
        public static Knowledge GetArticle(int id, bool translate, bool editMode = false)
        {
            using (var scope = ConnectionScope.Get())
            {
                var enableTranslate = Translations.IsEnabled();
                // The ArticleLoc row is joined only when the article's locale differs from the
                // person's locale. Articles already in that locale therefore always show their own
                // text. The @translate parameter is read inside GetArticleColumns.
                var model = scope.Connection.Query<Knowledge>($@"
                SELECT {GetArticleColumns(onlyColumnsforList: false)}
                    ,kf.Rating --individual article rating
                FROM tArticle a
                LEFT JOIN ArticleLoc al ON al.ArticleId = a.iArticleId AND al.LocaleId = @localeId AND a.LocaleId != @localeId
                LEFT JOIN KnowledgeFeedback kf ON kf.KnowledgeId = a.iArticleId and kf.PersonId = @personId
                {GetFeedbackJoin()}
                WHERE a.iArticleId = @articleId 
                ", new
                {
                    articleId = id,
                    localeId = PersonPrincipal.CurrentPerson.LocaleId(),
                    translate = translate && enableTranslate,
                    personId = PersonPrincipal.CurrentPersonId,
                }, transaction: scope.Transaction
                ).FirstOrDefault();

                // Attachments are read without content. The default of GetKnowledgeAttachments
                // excludes pictures placed in the text.
                model.KnowledgeAttachments = GetKnowledgeAttachments(id, false).ToList();
                model.Attachments = new AttachmentsModel();

                if (translate && enableTranslate)
                {
                    try
                    {
                        Translate(model);
                    }
                    catch (Exception ex) when (ex is TranslationRequestLenghtExceeded || ex is TranslationsQuotaExceededException)
                    {
                        // The early return skips the HTML preparation, so the model comes back
                        // with unprocessed HTML, canTranslate set to false and a localized reason.
                        model.canTranslate = false;
                        model.errorMessage = ex switch
                        {
                            TranslationRequestLenghtExceeded => Localization.CantTranslateTextIsTooLong,
                            TranslationsQuotaExceededException => Localization.DailyTranslationQuotaExceeded,
                            _ => string.Empty
                        };
                        return model;
                    }
                }

                // Reading inlines images and keeps only the remaining files. Editing moves inline
                // images into the temporary store under UniqueUploadId.
                if (!editMode)
                {
                    model.PrepareHtmlArticle();
                }
                else
                {
                    model.PrepareHtmlArticleForEdit();
                }

                return model;
            }
        }

        /// <summary>
        /// Brings the model into the current person's locale in its own transaction. If the article
        /// has no LocaleId, the language is detected and written to tArticle. The model's texts are
        /// then replaced from the ArticleLoc row only when Article.TranslateToLanguage returns
        /// true.
        /// </summary>
        public static Knowledge Translate(Knowledge model)
        {
            var localeIdDestination = PersonPrincipal.CurrentPerson.LocaleId();
            using (var scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();
                // Nothing is changed when the article is already in the person's locale or a
                // complete translation row exists.
                if (!IsWholeArticleTranslated(model))
                {
                    int? sourceLocaleId = model.LocaleId;

                    if (sourceLocaleId == null)
                    {
                        // Detection reads the name, annotation and text joined with spaces.
                        model.LocaleId = Translations.DetectLanguage(model.sArticle + " " + model.mArticleAnnotation + " " + model.mArticle);
                        scope.Connection.Execute("UPDATE tArticle SET LocaleId = @localeId WHERE iArticleId = @articleId", new
                        {
                            localeId = model.LocaleId,
                            articleId = model.iArticleId,
                        }, transaction: scope.Transaction);
                    }
                    sourceLocaleId = model.LocaleId;
                    // The detected or stored source locale is compared with the person's locale
                    // before any translation call is made.
                    if (sourceLocaleId != PersonPrincipal.CurrentPerson.LocaleId() && Article.TranslateToLanguage(model.iArticleId, localeIdDestination))
                    {
                        var translated = scope.Connection.QueryFirstOrDefault<ArticleLoc>(@"
                    SELECT * FROM ArticleLoc WHERE [ArticleId] = @articleId AND [LocaleId] = @localeId", new
                        {
                            articleId = model.iArticleId,
                            localeId = localeIdDestination,
                        }, transaction: scope.Transaction);
                        model.sArticle = translated.Name;
                        model.mArticleAnnotation = translated.Annotation;
                        model.mArticle = translated.Text;
                        model.HtmlArticle = translated.HtmlText;
                        // The model now reports the destination locale and is flagged as
                        // automatically translated for the view.
                        model.LocaleId = localeIdDestination;
                        model.IsAutomaticallyTranslated = true;
                    }
                }
                scope.CommitTransaction();
                return model;
            }
        }

        /// <summary>
        /// Returns true when the article's locale equals the person's locale. Otherwise it needs an
        /// ArticleLoc row in which Name, Annotation, Text and HtmlText are all non-empty, so a
        /// partly filled row counts as untranslated.
        /// </summary>
        private static bool IsWholeArticleTranslated(Knowledge model)
        {
            int articleId = model.iArticleId;

            using (var scope = ConnectionScope.Get())
            {
                if (model.LocaleId == PersonPrincipal.CurrentPerson.LocaleId()) { return true; }

                var translation = scope.Connection.Query<ArticleLoc>(@"
                SELECT * FROM ArticleLoc WHERE ArticleId = @id AND LocaleId = @localeId",
                    new { id = articleId, localeId = PersonPrincipal.CurrentPerson.LocaleId() }, transaction: scope.Transaction).FirstOrDefault();

                return translation != null &&
                       (!string.IsNullOrEmpty(translation.Name)
                       && !string.IsNullOrEmpty(translation.Annotation)
                       && !string.IsNullOrEmpty(translation.Text)
                       && !string.IsNullOrEmpty(translation.HtmlText));
            }
        }

        internal static string GetArticleColumns(bool onlyColumnsforList = true)
        {
            return @"a.[iArticleId]
                  ,CASE
                        WHEN @translate = 1 THEN COALESCE(al.[Name], a.[sArticle])
                        ELSE a.[sArticle]
                    END AS [sArticle]
                  ,CASE
                        WHEN @translate = 1 AND al.[Annotation] = '' THEN a.[mArticleAnnotation]
                        WHEN @translate = 1 THEN COALESCE(al.[Annotation], a.[mArticleAnnotation])
                        ELSE a.[mArticleAnnotation]
                    END AS [mArticleAnnotation]
                  ,CASE
                        WHEN @translate = 1 AND al.[Id] IS NOT NULL THEN 1
                        ELSE 0
                    END AS [IsAutomaticallyTranslated]
                  ,a.[Order]
                  ,a.[dArticleModified]
                    ,ks.FeedbackScore
                    ,ks.FeedbackPositiveCount
                    ,ks.FeedbackNegativeCount
                    ,ks.ViewCount
                " + (!onlyColumnsforList ? @"
                  ,CASE
                        WHEN @translate = 1 AND al.[Text] = '' THEN a.[mArticle]
                        WHEN @translate = 1 THEN COALESCE(al.[Text], a.[mArticle])
                        ELSE a.[mArticle]
                    END AS [mArticle]
                  ,a.[dArticleCreated]
                  ,a.[liArticleAuthorPersonId]
                  ,a.[ModifierPersonId]
                  ,CASE
                        WHEN @translate = 1 AND al.[HtmlText] = '' THEN a.[HtmlArticle]
                        WHEN @translate = 1 THEN COALESCE(al.[HtmlText], a.[HtmlArticle])
                        ELSE a.[HtmlArticle]
                    END AS [HtmlArticle]
                  ,a.[Published]
                  ,a.[Removed]
                  ,a.[HtmlArticleBinary]
                  ,a.[HtmlArticleBinaryExt]
                  ,a.[LocaleId]" : "");

        }

        /// <summary>
        /// Aggregates KnowledgeFeedback per article. For example, ratings 1, 1, 0 and one NULL give
        /// FeedbackScore 2*100/3 = 66 (integer division), positive 2, negative 1 and ViewCount 4.
        /// With no non-null ratings, NULLIF turns the divisor into NULL and the score is NULL.
        /// </summary>
        internal static string GetFeedbackJoin()
        {
            return @"LEFT JOIN (
                    SELECT 
                        KnowledgeId,
                        CAST(
                            SUM(CASE WHEN Rating = 1 THEN 1 ELSE 0 END) * 100 
                            / NULLIF(COUNT(Rating), 0) 
                            AS INT
                        ) AS FeedbackScore,
                        SUM(CASE WHEN Rating = 1 THEN 1 ELSE 0 END) AS FeedbackPositiveCount,
                        SUM(CASE WHEN Rating = 0 THEN 1 ELSE 0 END) AS FeedbackNegativeCount,
                        COUNT(KnowledgeId) AS ViewCount
                    FROM KnowledgeFeedback
                    GROUP BY KnowledgeId
                ) ks ON ks.KnowledgeId = a.iArticleId
            ";
        }

        /// <summary>
        /// Leaves a null HTML as it is. Otherwise AttachmentHelper inserts the in-text images into
        /// the HTML and returns the files it did not use, which replace the attachment list. The
        /// links are also passed through SecureTargetBlankLinks.
        /// </summary>
        private void PrepareHtmlArticle()
        {
            if (HtmlArticle == null)
            {
                return;
            }
            HtmlArticle = AttachmentHelper.InsertIntextImageToHtml(HtmlArticle, KnowledgeAttachments, out var remainingFiles);

            HtmlArticle = HtmlArticle.SecureTargetBlankLinks();
            KnowledgeAttachments = remainingFiles.ToList();
        }

        /// <summary>
        /// Rewrites each inline image reference found by GetCIDsFromHtml for the editor.
        /// </summary>
        private void PrepareHtmlArticleForEdit()
        {
            if (HtmlArticle == null)
            {
                return;
            }
            var tempStore = DIContainerAccessor.Get<ITemporaryDocumentsStore>();
            var temporary = tempStore.GetFiles(UniqueUploadId);

            // Each inline image is copied into the temporary store under UniqueUploadId (once: a
            // copy it already holds is reused) and its reference replaced by a URL, so the editor
            // can show and resubmit it.
            var cids = new List<Tuple<int, string>>();
            cids = AttachmentHelper.GetCIDsFromHtml(HtmlArticle, false);
            foreach (var cid in cids)
            {
                // The break makes this loop run at most once, so it only checks that the store
                // already holds files.
                foreach (var t in temporary.Keys)
                {
                    // A stored copy is matched by the id of the document it came from. With no
                    // match, the default key is Guid.Empty.
                    var newFile = temporary.FirstOrDefault(f => f.Value.OriginalId == cid.Item1).Key;
                    // With no matching copy, the image is copied now and the key of the last
                    // returned entry is used.
                    if (newFile == Guid.Empty) { newFile = tempStore.Copy(UniqueUploadId, cid.Item1).Last().Key; }
                    HtmlArticle = HtmlArticle.Replace(cid.Item2, UrlHelper.Action("Temporary", "Document", new { id = newFile, uniqueId = UniqueUploadId }));
                    break;
                }
                // When the store was empty, the image is still copied, but the reference points to
                // the original document through Document/Get.
                if (temporary.Count() == 0)
                {
                    var image = tempStore.Copy(UniqueUploadId, cid.Item1);
                    if (image.Any())
                    {
                        var documentId = image.Last().Value.OriginalId;
                        HtmlArticle = HtmlArticle.Replace(cid.Item2, UrlHelper.Action("Get", "Document", new { id = documentId }));
                    }
                }
            }
        }

        /// <summary>
        /// Reads the article's documents through tDocument.GetByArticle inside a connection scope.
        /// withContent and notPicturesInText are passed on unchanged.
        /// </summary>
        public static IList<tDocument> GetKnowledgeAttachments(int id, bool withContent, bool notPicturesInText = true)
        {
            using (var scope = ConnectionScope.Get())
            {
                return tDocument.GetByArticle(id, withContent, notPicturesInText).ToList();
            }
        }

        /// <summary>
        /// A null id gives false. Otherwise the result is true only when ftCanManageKnowledge for
        /// the user lists the article.
        /// </summary>
        public static bool HaveKnowledgeRights(int? knowledgeId, int userId)
        {
            if (!knowledgeId.HasValue) { return false; }
            using (var scope = ConnectionScope.Get())
            {
                var haveRights = scope.Connection.ExecuteScalar<bool>(@"
                    SELECT CASE WHEN EXISTS (
                        SELECT 1 FROM dbo.ftCanManageKnowledge(@userId) WHERE ArticleId = @knowledgeId
                    ) THEN 1 ELSE 0 END
                    ", new
                {
                    userId = userId,
                    knowledgeId = knowledgeId
                }, transaction: scope.Transaction);

                return haveRights;
            }
        }

        /// <summary>
        /// Soft delete: stamps Removed with the UTC time and records the current person as
        /// modifier. Ids of zero or below throw before any query runs.
        /// </summary>
        public void Remove(int articleId)
        {
            if (articleId <= 0) { throw new InvalidOperationException(); }

            using (var scope = ConnectionScope.Get())
            {
                scope.Connection.Execute("UPDATE tArticle SET Removed=GETUTCDATE(), ModifierPersonId=@personId WHERE iArticleId = @articleId", new
                {
                    articleId,
                    personId = PersonPrincipal.CurrentPersonId,
                }, transaction: scope.Transaction);
            }
        }

        /// <summary>
        /// Reverses Remove by clearing Removed and records the current person as modifier. Ids of
        /// zero or below throw.
        /// </summary>
        public void RestoreRemoved(int articleId)
        {
            if (articleId <= 0) { throw new InvalidOperationException(); }

            using (var scope = ConnectionScope.Get())
            {
                scope.Connection.Execute("UPDATE tArticle SET Removed=NULL, ModifierPersonId=@personId WHERE iArticleId = @articleId", new
                {
                    articleId,
                    personId = PersonPrincipal.CurrentPersonId,
                }, transaction: scope.Transaction);
            }
        }

        /// <summary>
        /// Returns the linked section names in the person's locale, ordered by sHdSection, together
        /// with all their ids. For example, five sections A to E give "A, B, C, ..." and
        /// "1,2,3,4,5". Id 0 returns two empty strings.
        /// </summary>
        public static (string, string) GetAttachedToServices(int id)
        {
            if (id == 0) { return new(string.Empty, string.Empty); }

            using (var scope = ConnectionScope.Get())
            {
                // The locale filter in WHERE drops sections that have no row for the person's
                // locale, even though the join is a LEFT JOIN.
                string sql = @"SELECT ths.LocalizedSection, ahs.SectionId
                            FROM
                            ArticleHdSection ahs
                            LEFT JOIN vHdSectionLoc ths on ths.iHdSectionId = ahs.SectionId
                            WHERE ArticleId = @articleId and ths.iHdSectionLocaleId = @LocaleId
                            ORDER BY ths.sHdSection";
                // The tuple is filled by column position: Item1 holds the name and Item2 holds the
                // section id.
                var attachedToServices = scope.Connection.Query<(string, string)>(sql, new { articleId = id, LocaleId = PersonPrincipal.CurrentPerson.LocaleId() }, transaction: scope.Transaction).ToList();
                var sections = string.Empty;
                var sectionsIds = string.Empty;
                if (attachedToServices.Any())
                {
                    sections = string.Join(", ", attachedToServices.Select(x => x.Item1).Take(3));
                    if (attachedToServices.Count > 3)
                    {
                        sections += ", ...";
                    }
                    sectionsIds = string.Join(",", attachedToServices.Select(x => x.Item2));
                }

                return (sections, sectionsIds);
            }
        }

        /// <summary>
        /// The order matters. The article id must exist before images, attachments and section
        /// links are saved against it, and HtmlArticleBinary is built only after the row has been
        /// updated.
        /// </summary>
        public void Execute()
        {
            var isNew = false;
            using (var scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();
                if (!string.IsNullOrEmpty(AttachmentsToDelete))
                {
                    DeleteAttachments(AttachmentsToDelete);
                }
                // A null LocaleId also means the next Translate call detects the language again.
                LocaleId = null; //save original language only
                if (iArticleId == 0)
                {
                    isNew = true;
                    // A new article gets a placeholder row first, so the generated id can be used
                    // by the steps that follow.
                    iArticleId = (int)scope.Connection.Insert(new tArticle() { iArticleId = iArticleId }, transaction: scope.Transaction);
                }
                // Scripts are stripped and one plain outer div is removed. The HTML is then
                // wrapped in a div styled with the service desk style.
                HtmlArticle = HtmlArticle.StripJavaScript(true);
                HtmlArticle = RemoveBoundaryDivTags(HtmlArticle);
                HtmlArticle = $"<div style=\"{Mimerex.API.Common.DbProperty.ServiceDesk_HtmlStyle}\">{HtmlArticle}</div>";
                // Hands the HTML, upload key and article id to tAct.SaveImagesFromStore and keeps
                // the HTML it returns.
                HtmlArticle = tAct.SaveImagesFromStore(HtmlArticle, this.UniqueUploadId, "liDocumentArticleId", this.iArticleId, HtmlObjectType.KB, this);
                HtmlArticleBinaryExt = ".html";

                // The cast makes the generic type tArticle, so only tArticle's properties are
                // mapped to columns.
                scope.Connection.Update(this as tArticle, transaction: scope.Transaction);

                UpdateArticleHdSection(iArticleId, AttachedToServicesIds);

                this.SaveAttachmentsFromStore();
                // The binary copy is computed in SQL from the HtmlArticle value just saved, with a
                // two-byte prefix.
                scope.Connection.Execute("UPDATE tArticle SET HtmlArticleBinary= 0xFFFE + CAST(HtmlArticle AS VARBINARY(MAX)) WHERE iArticleId = @articleId", new { articleId = iArticleId }, transaction: scope.Transaction);
                scope.CommitTransaction();
            }
            // delete translations so articles can be retranslated
            if (!isNew) { Article.DeleteAllTranslations(iArticleId); }
            // Runs after commit for both new and existing articles.
            Mimerex.API.AI.Assistant.OnArticleChange(iArticleId);
        }

        /// <summary>
        /// Removes one outer div only when the text both starts with "&lt;div&gt;" and ends with
        /// "&lt;/div&gt;". For example, "&lt;div&gt;Hi&lt;/div&gt;" (13 characters) gives
        /// Substring(5, 13 - 11) = "Hi".
        /// </summary>
        private string RemoveBoundaryDivTags(string input)
        {
            if (input.StartsWith("<div>") && input.EndsWith("</div>") && input.Length >= "<div>".Length + "</div>".Length)
            {
                return input.Substring("<div>".Length, input.Length - ("<div>".Length + "</div>".Length));
            }
            return input;
        }

        /// <summary>
        /// Parses the ids, for example " 4, x,7," gives [4, 7]. It deletes only documents that
        /// belong to this article and makes no query when no id parses.
        /// </summary>
        private void DeleteAttachments(string attachs)
        {
            var stringArr = attachs.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            var attachmentsList = new List<int>(stringArr.Length);
            foreach (var attachmentId in stringArr)
            {
                if (int.TryParse(attachmentId, out int id))
                {
                    attachmentsList.Add(id);
                }
            }
            if (attachmentsList.Count == 0) { return; }

            using (var scope = ConnectionScope.Get())
            {
                scope.Connection.Execute("DELETE FROM tDocument WHERE liDocumentArticleId = @articleId AND iDocumentId IN @attachmentsIds", new { articleId = iArticleId, attachmentsIds = attachmentsList }, transaction: scope.Transaction);
            }
        }

        /// <summary>
        /// Saves every file held in the temporary store under Attachments.UniqueUploadId, which is
        /// a different key from the article's UniqueUploadId, as a KB attachment of this article.
        /// </summary>
        private void SaveAttachmentsFromStore()
        {
            using (var scope = ConnectionScope.Get())
            {
                if (Attachments != null) Attachments.Validate();

                var tempStore = DIContainerAccessor.Get<ITemporaryDocumentsStore>();
                var temporary = tempStore.GetFiles(Attachments.UniqueUploadId);
                foreach (var t in temporary.Keys)
                {
                    temporary[t].SaveAttachments(HtmlObjectType.KB, iArticleId);
                }
            }
        }

        /// <summary>
        /// Replaces the article's section links. With a null string it does nothing. Otherwise it
        /// deletes the existing links and inserts one row per id, so "3,-1,5" stores sections 3 and
        /// 5. Every entry must parse as an integer.
        /// </summary>
        private void UpdateArticleHdSection(int knowledgeId, string selectedSections)
        {
            if (selectedSections == null) { return; }
            var selectedSectionsList = selectedSections.Split(",").ToList();
            using (var scope = ConnectionScope.Get())
            {
                if (knowledgeId != 0)
                {
                    scope.Connection.Execute("DELETE FROM ArticleHdSection WHERE ArticleId = @knowledgeId", new { knowledgeId = knowledgeId }, transaction: scope.Transaction);
                }

                foreach (string section in selectedSectionsList)
                {
                    if (int.Parse(section) != -1)
                    {
                        ArticleHdSection articleHdSecton = new ArticleHdSection();
                        articleHdSecton.ArticleId = knowledgeId;
                        articleHdSecton.SectionId = int.Parse(section);
                        scope.Connection.Insert(articleHdSecton, transaction: scope.Transaction);
                    }
                }
            }
        }

    }


    /// <summary>
    /// Button in a grid that holds an MVC action, controller, route values and, through the second
    /// constructor, a target URL.
    /// </summary>
    public class KnowledgeAction
    {
        /// <summary>
        /// Akce pro tlačítka v mřížce
        /// </summary>
        public KnowledgeAction(string text,
            string action,
            string controller,
            object routeVariables)
        {
            Text = text;
            Controller = controller;
            RouteVariables = routeVariables;
            Action = action;
        }

        public KnowledgeAction(string text,
            string action,
            string controller,
            object routeVariables,
            string url)
        {
            Text = text;
            Controller = controller;
            RouteVariables = routeVariables;
            Action = action;
            Url = url;
        }

        public KnowledgeAction()
        {
        }

        /// <summary>
        /// Příkaz web MVC
        /// </summary>
        public string Action { get; set; }

        /// <summary>
        /// Třída controlleru web MVC
        /// </summary>
        public string Controller { get; set; }

        /// <summary>
        /// Anonymní parametry akce
        /// </summary>
        public object RouteVariables { get; set; }

        /// <summary>
        /// Popisek tlačítka
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Cílová URL
        /// </summary>
        public string Url { get; set; }
    }

    /// <summary>
    /// Data for the knowledge list view: article tiles, external articles, words to highlight and
    /// attachments.
    /// </summary>
    public class KnowledgeListModel
    {
        /// <summary> Knowledge article dlaždice </summary>
        public List<BaseTileModel> KnowledgeTiles { get; set; }

        /// <summary> Extern articles </summary>
        public List<ExternalArticle> ExternalArticles { get; set; }
        public List<string> WordsToHighlight { get; set; }
        public IEnumerable<tDocument> KnowledgeAttachments { get; set; }
    }

    /// <summary>
    /// Raw tArticle row whose inline images are prepared for editing under an upload id chosen by
    /// the caller.
    /// </summary>
    public class SelectedKnowledge : tArticle
    {
        public IEnumerable<tDocument> KnowledgeAttachments { get; set; }

        /// <summary>
        /// Kept out of Dapper.Contrib writes. It is set on the instance whose GetSelectedKnowledge
        /// is called, not on the model that method returns.
        /// </summary>
        [Ignore]
        private Guid UniqueUploadId { get; set; }

        public SelectedKnowledge()
        {
            UniqueUploadId = Guid.NewGuid();
        }
        /// <summary>
        /// Returns a new instance read with SELECT *. Attachments are loaded and images prepared
        /// only when the HTML and uploadId are both non-null. Otherwise KnowledgeAttachments stays
        /// unset.
        /// </summary>
        public SelectedKnowledge GetSelectedKnowledge(int id, string uploadId)
        {
            using (var scope = ConnectionScope.Get())
            {
                var model = scope.Connection.Query<SelectedKnowledge>(@"
                        SELECT * FROM tArticle WHERE iArticleId = @articleId 
                        ", new { articleId = id }, transaction: scope.Transaction).FirstOrDefault();
                if (model.HtmlArticle != null && uploadId != null)
                {
                    this.UniqueUploadId = new Guid(uploadId);
                    model.KnowledgeAttachments = Knowledge.GetKnowledgeAttachments(id, false);
                    model.PrepareHtmlArticleForEdit(uploadId);
                }
                return model;
            }
        }

        /// <summary>
        /// For each distinct inline image, the image is removed from the attachment list, copied
        /// into the store under uploadId, and its marker is replaced with a Document/Temporary URL.
        /// </summary>
        private void PrepareHtmlArticleForEdit(string uploadId)
        {
            if (string.IsNullOrEmpty(this.HtmlArticle)) { return; }

            // An image shown twice is taken once: Replace rewrites every occurrence of its marker.
            var cids = AttachmentHelper.GetCIDsFromHtml(HtmlArticle, false).DistinctBy(i => i.Item1).ToDictionary(i => i.Item1, i => i.Item2);

            foreach (var cid in cids)
            {
                // AsList returns the same List when the attachments already are one, so RemoveAll
                // changes KnowledgeAttachments itself.
                KnowledgeAttachments.AsList().RemoveAll(d => d.iDocumentId == cid.Key);
                int id = cid.Key;
                var tAttachment = tDocument.Get(id);
                // When the document no longer exists, its marker stays in the HTML unchanged.
                if (tAttachment != null)
                {
                    var tempStore = DIContainerAccessor.Get<ITemporaryDocumentsStore>();
                    var copiedDocuments = tempStore.Copy(new Guid(uploadId), id);
                    // The key of the first copied entry becomes the id in the temporary URL.
                    var file = copiedDocuments.FirstOrDefault();
                    HtmlArticle = HtmlArticle.Replace(cid.Value, UrlHelper.Action("Temporary", "Document", new { id = file.Key.ToString(), uniqueId = uploadId }));
                }
            }

        }

    }
}
