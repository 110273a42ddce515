/*
 * Loads, translates, marks as read and checks permissions for single news items, and creates new
 * ones. GetSingleNews reads a News row together with its NewsLoc row for the current person's
 * locale, then prepareModel converts dates, secures links, loads attachments and sets Manage. When
 * translation is asked for and enabled, Translate detects a missing source language, requests a
 * translation and copies the NewsLoc texts into the model. GetSingleNewsFromProvider reads the row
 * from a provider tenant's database instead. NewsNewModel.Execute inserts a news item, rewrites
 * its HTML and plaintext, and links it to sections and attachments in one transaction, then
 * triggers translation and an assistant notification after the commit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Infrastructure;
using System.ComponentModel.DataAnnotations;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Infrastructure.Data;
using Dapper;
using Mimerex.Global;
using Microsoft.Data.SqlClient;
using Dapper.Contrib.Extensions;
using Mimerex.API.Utils;
using System.Reflection.PortableExecutable;
using Microsoft.AspNetCore.DataProtection;
using Mimerex.API.Common;
using Mimerex.WebApp.Service.Common.Interfaces;

namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// A news item shaped for display, with extra fields filled from the database by the static
    /// loaders below.
    /// </summary>
    public class NewsSingleModel : News
    {
        /// <summary>
        /// Filled by prepareModel from tDocument.GetBySingleNews, using ProviderId so that provider
        /// news gets the provider's attachments.
        /// </summary>
        public IEnumerable<tDocument> SingleNewsAttachments;
        /// <summary>
        /// The default of -1 marks local news. GetSingleNewsFromProvider sets a positive tenant id
        /// before prepareModel runs, and prepareModel treats any value of 0 or less as local.
        /// </summary>
        public int ProviderId { get; set; } = -1;
        public bool Manage { get; set; }
        public bool IsAutomaticallyTranslated { get; set; }

        public string HtmlNewsWithIntextImages
        {
            get
            {
                // Computed on each read from the current HtmlText, so it reflects any text that
                // Translate has swapped in. In-text images are resolved against ProviderId.
                return AttachmentHelper.InsertIntextImageToHtml(this.HtmlText, this.ProviderId);
            }
        }

        public static NewsSingleModel GetSingleNews(int id, bool translate)
        {
            // This variable holds whether the feature is enabled and is sent as
            // @isTranslationsActivated, while the translate argument is sent as @needTranslation.
            // Localized columns are chosen only when both are 1.
            var needTranslation = Translations.IsEnabled();

            using (var scope = ConnectionScope.Get())
            {
                // The join finds a NewsLoc row only when the person's locale differs from the news
                // locale. COALESCE falls back to the base column only on NULL, not on an empty
                // string. Example: news in locale 1, person in locale 2, and a NewsLoc row with a
                // Subject but an empty HtmlText gives the localized Subject, an empty HtmlText,
                // LocaleId 1 (not every text is non-empty) and IsAutomaticallyTranslated 1.
                // FirstOrDefault yields null when no row has the id.
                NewsSingleModel result = scope.Connection.Query<NewsSingleModel>(
                    @"
                SELECT
                    n.[id],
                    n.[CreatedDate],
                    CASE
                        WHEN @isTranslationsActivated = 1 AND @needTranslation = 1 THEN COALESCE(nloc.[Subject], n.[Subject])
                        ELSE n.[Subject]
                    END AS [Subject],
                    CASE
                        WHEN @isTranslationsActivated = 1 AND @needTranslation = 1 THEN COALESCE(nloc.[Text], n.[Text])
                        ELSE n.[Text]
                    END AS [Text],
                    n.[Order],
                    n.[ShowEndDate],
                    n.[CreatedByPersonId],
                    CASE
                        WHEN @isTranslationsActivated = 1 AND @needTranslation = 1 THEN COALESCE(nloc.[HtmlText], n.[HtmlText])
                        ELSE n.[HtmlText]
                    END AS [HtmlText],
                    n.[SentDate],
                    n.[Important],
                    n.[PublishToTenants],
                    n.[ShowToRequesters],
	                CASE
		                WHEN @isTranslationsActivated = 1 AND @needTranslation = 1 AND nloc.[Subject] <> '' AND nloc.[Text] <> '' AND nloc.[HtmlText] <> '' THEN COALESCE(nloc.[LocaleId], n.[LocaleId])
		                ELSE n.[LocaleId]
	                END AS [LocaleId],
                    CASE
                        WHEN @isTranslationsActivated = 1 AND @needTranslation = 1 AND nloc.[NewsId] IS NOT NULL THEN 1
                        ELSE 0
                    END AS [IsAutomaticallyTranslated]
                FROM News n
                LEFT JOIN NewsLoc nloc ON nloc.NewsId = n.id AND nloc.LocaleId = @localeId AND n.LocaleId != @localeId
                WHERE n.id = @Id
                ", new
                {
                    Id = id,
                    localeId = PersonPrincipal.CurrentPerson.LocaleId(),
                    needTranslation = translate,
                    isTranslationsActivated = needTranslation
                }, scope.Transaction).FirstOrDefault();

                // Runs before Translate, so dates and attachments are prepared once, whatever text
                // Translate swaps in afterwards.
                result.prepareModel();

                // Translation needs both the caller's request and the enabled feature, the same
                // pair the SQL checks.
                if (translate && needTranslation)
                {
                    Translate(result);
                }

                return result;
            }
        }

        /// <summary>
        /// Mutates the given model in place and returns the same instance. It opens its own
        /// transaction, so the LocaleId update and the NewsLoc read commit together.
        /// </summary>
        public static NewsSingleModel Translate(NewsSingleModel model)
        {
            var currentPersonLocaleId = PersonPrincipal.CurrentPerson.LocaleId();

            using (var scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();

                // True also when the news is already in the person's locale, in which case nothing
                // is detected or requested.
                if (!IsWholeNewsTranslated(model))
                {
                    if (model.LocaleId == null)
                    {
                        // Detection sees the subject and the plaintext joined by a space. The
                        // result is saved so that later loads skip detection.
                        model.LocaleId = Translations.DetectLanguage(model.Subject + " " + model.Text);

                        scope.Connection.Execute(
                            "UPDATE News SET LocaleId = @localeId WHERE id = @newsId",
                            new { newsId = model.id, localeId = (int?)model.LocaleId },
                            scope.Transaction);
                    }

                    // Compared against the freshly detected locale, so news detected in the
                    // person's own language makes no translation request. The NewsLoc texts are
                    // copied only when TranslateToLanguage reports success.
                    if (model.LocaleId != PersonPrincipal.CurrentPerson.LocaleId() && Mimerex.API.SD.News.TranslateToLanguage(model.id, currentPersonLocaleId))
                    {
                        // Read inside the same transaction, so it sees any NewsLoc row that the
                        // translation call has already stored.
                        var newsLoc = scope.Connection.QueryFirstOrDefault<NewsLoc>(@"
                    SELECT * FROM NewsLoc WHERE [NewsId] = @newsId AND [LocaleId] = @localeId", 
                      new { newsId = model.id, localeId = currentPersonLocaleId }, scope.Transaction);

                        model.Subject = newsLoc.Subject;
                        model.Text = newsLoc.Text;
                        model.HtmlText = newsLoc.HtmlText;

                        // Setting the locale to the person's own marks the model as now being in
                        // their language.
                        model.LocaleId = currentPersonLocaleId;
                        // Set here as well as by the SQL, because the NewsLoc row may not have
                        // existed when GetSingleNews ran its query.
                        model.IsAutomaticallyTranslated = true;
                    }
                }

                scope.CommitTransaction();

                return model;
            }
        }

        /// <summary>
        /// A news item counts as whole only when it is already in the person's locale, or when its
        /// NewsLoc row for that locale has all three texts non-empty. A partly filled row returns
        /// false, so Translate requests a translation again.
        /// </summary>
        private static bool IsWholeNewsTranslated(NewsSingleModel model)
        {
            var id = model.id;

            using (var scope = ConnectionScope.Get())
            {
                if (model.LocaleId == PersonPrincipal.CurrentPerson.LocaleId())
                {
                    return true;
                }

                // The final true is Dapper's buffered flag, so the rows are read fully before
                // FirstOrDefault takes the first.
                var result = scope.Connection.Query<NewsLoc>(@"
                SELECT * FROM NewsLoc WHERE NewsId = @id AND LocaleId = @localeId", new
                {
                    id = id,
                    localeId = PersonPrincipal.CurrentPerson.LocaleId()
                }, scope.Transaction, true).FirstOrDefault();

                return result != null &&
                        !string.IsNullOrEmpty(result.Subject) &&
                        !string.IsNullOrEmpty(result.Text) &&
                        !string.IsNullOrEmpty(result.HtmlText);
            }
        }

        /// <summary>
        /// Returns null when multitenancy is off. Otherwise it opens a dedicated connection to the
        /// provider tenant's database and reads the base row without any localization.
        /// </summary>
        public static NewsSingleModel GetSingleNewsFromProvider(int id, int providerId)
        {
            if (Global.Connection.Multitenant.IsEnabled)
            {
                using (SqlConnection tenantConnection = new SqlConnection(Global.Connection.Multitenant.GetConnectionStringForTenantId(providerId, true)))
                {
                    tenantConnection.Open();

                    // SELECT * maps only columns that exist in News, so IsAutomaticallyTranslated
                    // stays false.
                    var result = tenantConnection.QueryFirstOrDefault<NewsSingleModel>("SELECT * FROM News WHERE id = @id", new { id });

                    // Must precede prepareModel: it makes Manage false and points attachment
                    // loading at the provider.
                    result.ProviderId = providerId;
                    result.prepareModel();

                    return result;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Marks the news as read by the current person once (the first display is kept). News of a
        /// provider tenant (providerId > 0) is marked in that tenant's database under the current
        /// tenant's id, as the provider query reads it; local news under no tenant.
        /// </summary>
        public void ReadNews(int providerId)
        {
            // The check and the insert run as one batch. ISNULL(..., -1) on both sides lets a NULL
            // tenant match a NULL parameter, so repeated local reads (NULL = NULL) find the first
            // row and insert nothing more.
            const string sql = @"IF NOT EXISTS (SELECT 1 FROM NewsRead WHERE NewsId = @newsId AND PersonId = @personId AND ISNULL(TenantId, -1) = ISNULL(@tenantId, -1))
                INSERT INTO NewsRead (NewsId, PersonId, FirstDisplayed, TenantId) VALUES (@newsId, @personId, GETUTCDATE(), @tenantId)";
            if (providerId > 0)
            {
                // With multitenancy off, a provider read is not recorded at all.
                if (!Global.Connection.Multitenant.IsEnabled) { return; }
                // The tenant is resolved from the request host. When no tenant matches, ?.Id gives
                // null and the row is stored with a NULL TenantId.
                int? tenantId = Global.Connection.Multitenant.GetCurrentTenant(HttpContextExtensions.GetDnsSafeHost())?.Id;
                using (SqlConnection tenantConnection = new SqlConnection(Global.Connection.Multitenant.GetConnectionStringForTenantId(providerId, true)))
                {
                    tenantConnection.Open();
                    tenantConnection.Execute(sql, new { newsId = this.id, personId = PersonPrincipal.CurrentPersonId, tenantId });
                }
            }
            else
            {
                using (var scope = ConnectionScope.Get())
                {
                    // The cast gives the anonymous member a type, which a bare null literal cannot
                    // have.
                    scope.Connection.Execute(sql, new { newsId = this.id, personId = PersonPrincipal.CurrentPersonId, tenantId = (int?)null }, scope.Transaction);
                }
            }
        }

        /// <summary>
        /// Mutates the model in place and is meant to run once per load, because CreatedDate and
        /// ShowEndDate are shifted from UTC to local each time it runs. ProviderId must already be
        /// set.
        /// </summary>
        private void prepareModel()
        {
            this.HtmlText = StringLib.SecureTargetBlankLinks(this.HtmlText);
            this.CreatedDate = PersonPrincipal.CurrentPerson.ConvertUtcDateToLocal(this.CreatedDate);

            if (this.ShowEndDate != null)
            {
                this.ShowEndDate = PersonPrincipal.CurrentPerson.ConvertUtcDateToLocal(this.ShowEndDate.Value);
            }

            this.SingleNewsAttachments = tDocument.GetBySingleNews(this.id, true, false, ProviderId);
            // The && short-circuits, so provider news never queries IsManagable.
            this.Manage = this.ProviderId <= 0 && NewsSingleModel.IsManagable(this.id);
        }

        // vráti true/false podla toho ci je prihláseny uzivatel solver pre dotknuty service resp manager solvera
        public static bool IsManagable(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                // If the news has exactly one NewsHdSection row with a null HdSectionId (all
                // services), the query counts the person's solver, operator, manager and
                // exceptional-solver sections. Otherwise it counts the news's section rows that
                // are among them. Because the join is a LEFT JOIN, sections missing from
                // tHdSection also pass the removed-date filter. Example: news in sections 3 and 7,
                // person a solver in 7, so the count is 1.
                var result = scope.Connection.Query<int>(@"select case when (select count(*) from NewsHdSection where NewsId = @newsId and HdSectionId is null) = 1 
	then (select count (ST.iHdSectionId) from
(select
HdSectionId iHdSectionId, PersonId iPersonId from HdSectionSolver
union
select HdSectionId iHdSectionId, PersonId iPersonId from vHdSectionOperator
union
select HdSectionId iHdSectionId, PersonId iPersonId from HdSectionManager
union
select SectionId iHdSectionId, PersonId iPersonId from vHdSectionExceptionalSolver) ST
left join tHdSection HDS on HDS.iHdSectionId = ST.iHdSectionId
where HDS.dHdSectionRemoved is null and ST.iPersonId = @personId)
else (select count(*) from NewsHdSection where NewsId = @newsId and HdSectionId in (select ST.iHdSectionId
from
(select
HdSectionId iHdSectionId, PersonId iPersonId from HdSectionSolver
union
select HdSectionId iHdSectionId, PersonId iPersonId from vHdSectionOperator
union
select HdSectionId iHdSectionId, PersonId iPersonId from HdSectionManager
union
select SectionId iHdSectionId, PersonId iPersonId from vHdSectionExceptionalSolver) ST
left join tHdSection HDS on HDS.iHdSectionId = ST.iHdSectionId
where HDS.dHdSectionRemoved is null and ST.iPersonId = @personId)) end",
                        new
                        {
                            newsId = id,
                            personId = PersonPrincipal.CurrentPersonId
                        }, scope.Transaction, true).FirstOrDefault();

                // Any positive count grants management; a missing row gives 0, which is false.
                return result > 0;
            }
        }

        /// <summary>
        /// Same structure as IsManagable, but vSlaAccess is added to the role union. A person with
        /// only SLA access to a section can therefore view the news without managing it.
        /// </summary>
        public static bool HaveNewsAccess(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                // The CASE reduces both branches to 0 or 1 and casts to bit, so Dapper maps the
                // result straight to bool.
                var result = scope.Connection.Query<bool>(@"select
cast(case when (select count(*) from NewsHdSection where NewsId = @newsId and HdSectionId is null) = 1 then 
	case when (select count(ST.iHdSectionId) from (select 
            liSlaAccessHdSectionId iHdSectionId, 
            liSlaAccessPersonId iPersonId 
            from vSlaAccess
			union
			select
				HdSectionId iHdSectionId, 
				PersonId iPersonId 
			from HdSectionSolver
			union
			select 
				HdSectionId iHdSectionId, 
				PersonId iPersonId 
			from vHdSectionOperator
			union
			select 
				HdSectionId iHdSectionId, 
				PersonId iPersonId 
			from HdSectionManager
            union
			select 
				SectionId iHdSectionId, 
				PersonId iPersonId 
			from vHdSectionExceptionalSolver) ST
			left join tHdSection HDS on HDS.iHdSectionId = ST.iHdSectionId
			where HDS.dHdSectionRemoved is null and ST.iPersonId = @personId) > 0
		then 1 else 0 end
	else case when (select count(*) from NewsHdSection where NewsId = @newsId and HdSectionId in (select ST.iHdSectionId
from
(select 
    liSlaAccessHdSectionId iHdSectionId, 
    liSlaAccessPersonId iPersonId 
from vSlaAccess
union
select
HdSectionId iHdSectionId, PersonId iPersonId from HdSectionSolver
union
select HdSectionId iHdSectionId, PersonId iPersonId from vHdSectionOperator
union
select HdSectionId iHdSectionId, PersonId iPersonId from HdSectionManager
union
select SectionId iHdSectionId, PersonId iPersonId from vHdSectionExceptionalSolver) ST
left join tHdSection HDS on HDS.iHdSectionId = ST.iHdSectionId
where HDS.dHdSectionRemoved is null and ST.iPersonId = @personId)) > 0 then 1 else 0 end end as bit)",
                        new
                        {
                            newsId = id,
                            personId = PersonPrincipal.CurrentPersonId
                        }, scope.Transaction, true).FirstOrDefault();

                return result;
            }
        }
    }

    /// <summary>
    /// Form model for creating a news item. Its overrides only add localized Display labels and
    /// keep storage in the base class.
    /// </summary>
    public class NewsNewModel : News
    {
        [Display(Name = "Title", ResourceType = typeof(Localization))]
        public override string Subject 
        { 
            get
            {
                return base.Subject;
            }
            set
            {
                base.Subject = value;
            }
        }

        [Display(Name = "Text", ResourceType = typeof(Localization))]
        public override string HtmlText
        {
            get
            {
                return base.HtmlText;
            }
            set
            {
                base.HtmlText = value;
            }
        }

        [Display(Name = "OrderNews", ResourceType = typeof(Localization))]
        public override int Order
        {
            get
            {
                return base.Order;
            }
            set
            {
                base.Order = value;
            }
        }

        [Display(Name = "Important", ResourceType = typeof(Localization))]
        public override bool Important
        {
            get
            {
                return base.Important;
            }
            set
            {
                base.Important = value;
            }
        }

        [Display(Name = "PublishToRequesters", ResourceType = typeof(Localization))]
        public override bool ShowToRequesters
        {
            get
            {
                return base.ShowToRequesters;
            }
            set
            {
                base.ShowToRequesters = value;
            }
        }

        [Display(Name = "PublishToTenants", ResourceType = typeof(Localization))]
        public override bool PublishToTenants
        {
            get
            {
                return base.PublishToTenants;
            }
            set
            {
                base.PublishToTenants = value;
            }
        }

        [Display(Name = "Attachments", ResourceType = typeof(Localization))]
        public AttachmentsModel Attachments { get; set; }

        /// <summary>
        /// Execute copies its Value into ShowEndDate.
        /// </summary>
        [Display(Name = "ShowEndDate", ResourceType = typeof(Localization))]
        public CustomDateTimeModel EndShowDate { get; set; }

        public string AttachedToServices { get; set; }
        /// <summary>
        /// A comma-separated list of section ids that Execute parses with int.Parse.
        /// </summary>
        public string AttachedToServicesIds { get; set; }

        /// <summary>
        /// A fresh id per form instance. Execute uses it to find in-text images uploaded to the
        /// temporary store and to move them to the new news id.
        /// </summary>
        public Guid UniqueUploadId { get; set; }

        public UrlHelper Url { get; set; }


        public NewsNewModel()
        {
            // Form defaults: order 10 and visible to requesters.
            this.Order = 10;
            this.ShowToRequesters = true;
            this.Attachments = new AttachmentsModel();
            this.UniqueUploadId = Guid.NewGuid();
        }

        /// <summary>
        /// All database writes share one transaction. Translation and the assistant notification
        /// run only after the commit, and any translation failure is swallowed.
        /// </summary>
        public void Execute()
        {
            var insertedNewsId = 0;
            var needTranslation = Translations.IsEnabled();

            using (var scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();

                // Split on an empty string yields one empty entry, so the count is 1.
                var idSections = AttachedToServicesIds.Split(',');

                // Inserted first without HtmlText, because saving images needs the new id.
                var news = new News
                {
                    CreatedDate = DateTime.UtcNow,
                    Subject = this.Subject,
                    Important = this.Important,
                    PublishToTenants = this.PublishToTenants,
                    Order = this.Order,
                    ShowToRequesters = this.ShowToRequesters,
                    ShowEndDate = this.EndShowDate.Value,
                    CreatedByPersonId = PersonPrincipal.CurrentPersonId
                };

                // Insert returns the key as a long. It is stored on this model because images and
                // section rows reference it.
                this.id = (int)scope.Connection.Insert(news, scope.Transaction);
                NewsToShow.DeleteNewsCache();

                // JavaScript is stripped before images are extracted and the HTML is wrapped.
                HtmlText = HtmlText.StripJavaScript(true);
                // Images stored under UniqueUploadId are saved against the new id, and the result
                // is wrapped in a div carrying the configured service-desk style.
                news.HtmlText = "<div style=\"" + DbProperty.ServiceDesk_HtmlStyle + "\">" + tAct.SaveImagesFromStore(this.HtmlText, this.UniqueUploadId, "NewsId", this.id, tAct.HtmlObjectType.News, news) + "</div>";

                try
                {
                    // The truncated result is not kept. On any exception the stored HTML gets one
                    // more div wrapper.
                    tAct.TruncateInnerText(news.HtmlText, 500, 10, new List<string>(new string[] { "p", "li", "h1", "h2", "h3", "h4", "br" }));
                }
                catch (Exception)
                {
                    news.HtmlText = "<div>" + news.HtmlText + "</div>";
                }

                // The plaintext is derived from the final wrapped HTML, so Text and HtmlText
                // agree.
                news.Text = tAct.GetPlaintextWithImages(news.HtmlText, this.UniqueUploadId);

                try
                {
                    // A language is detected only for important news with translations enabled. A
                    // failed detection leaves LocaleId unset, and Translate later detects it on
                    // first display.
                    if (needTranslation && news.Important)
                    {
                        news.LocaleId = Translations.DetectLanguage(news.Subject + " " + news.Text);
                    }
                }
                catch
                {
                }

                // A second write stores HtmlText, Text and LocaleId on the row inserted above.
                scope.Connection.Update(news, scope.Transaction);

                insertedNewsId = news.id;

                // UNION removes duplicate (section, person) pairs, so this counts the distinct
                // non-removed sections where the person holds SLA access or a solver, operator or
                // manager role.
                var countOfServices = scope.Connection.Query<int>(@"select count(ST.iHdSectionId)
                from
                (select liSlaAccessHdSectionId iHdSectionId, liSlaAccessPersonId iPersonId from vSlaAccess
                union
                select HdSectionId iHdSectionId, PersonId iPersonId from HdSectionSolver
                union
                select HdSectionId iHdSectionId, PersonId iPersonId from vHdSectionOperator
                union
                select HdSectionId iHdSectionId, PersonId iPersonId from HdSectionManager) ST
                left join tHdSection HDS on HDS.iHdSectionId = ST.iHdSectionId
                where HDS.dHdSectionRemoved is null and ST.iPersonId = @personId",
                      new
                      {
                          personId = PersonPrincipal.CurrentPersonId
                      }, scope.Transaction, true).FirstOrDefault();


                // When the number of selected ids equals the person's section count, one row with
                // a null HdSectionId is stored, the case IsManagable and HaveNewsAccess read as
                // all services. Example: three sections held and three ids sent gives one null
                // row. Only the counts are compared, not the ids themselves.
                if (idSections.Count() == countOfServices)
                {
                    var newsHdSection = new NewsHdSection();
                    newsHdSection.NewsId = this.id;
                    scope.Connection.Insert(newsHdSection, scope.Transaction);
                }
                else
                {
                    // Otherwise each id becomes its own NewsHdSection row.
                    foreach (var s in idSections)
                    {
                        var newsHdSection = new NewsHdSection();
                        newsHdSection.NewsId = this.id;
                        newsHdSection.HdSectionId = int.Parse(s);
                        scope.Connection.Insert(newsHdSection, scope.Transaction);
                    }
                }

                // Runs before the commit, using its own ConnectionScope.
                SaveAttachmentsFromStore();

                scope.CommitTransaction();
            }

            try
            {
                if (needTranslation && this.Important)
                {
                    // Runs after the commit, using the id captured inside the transaction.
                    Mimerex.API.SD.News.Translate(insertedNewsId);
                }
            }
            catch
            {
            }

            // Called for every created news item, whether or not translation ran.
            Mimerex.API.AI.Assistant.OnNewsChanged(this.id);
        }

        private void SaveAttachmentsFromStore()
        {
            using (var scope = ConnectionScope.Get())
            {
                // Validate is skipped when Attachments is null.
                Attachments?.Validate();

                var store = DIContainerAccessor.Get<ITemporaryDocumentsStore>();

                // Files are grouped by upload id, and each group is saved against this news id.
                var storeFiles = store.GetFiles(Attachments.UniqueUploadId);

                foreach (var uploadId in storeFiles.Keys)
                {
                    storeFiles[uploadId].SaveAttachments(tAct.HtmlObjectType.News, this.id);
                }
            }
        }
    }
}
