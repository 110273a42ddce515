/*
 * Builds the list of news visible to a person, merging news from the current database with news
 * published to tenants from every other provider's database when multitenancy is on, and keeps
 * three summary values per person in a cache. On a miss each cached value is computed from Get and
 * kept for ten minutes under its property name and the current person id. UpdateCachedValues
 * recomputes all three from one list, and DeleteNewsCache drops them so the next read rebuilds
 * them. Translated subject and text replace the originals only for users who are only requesters
 * while automatic content translation is on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Text.Json.Serialization;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Infrastructure;
using Dapper;
using Dapper.Contrib.Extensions;
using static Dapper.Contrib.Extensions.SqlMapperExtensions;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.Global.Connection;
using Microsoft.Data.SqlClient;
using Mimerex.API.Common;
using Mimerex.API.AI;

namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// Adds read state, translation flag and source provider to a news row, and holds the static
    /// cache helpers.
    /// </summary>
    public class NewsToShow : News
    {
        private const int CacheMinutes = 10;

        public bool Read { get; set; }
        public bool IsAutomaticallyTranslated { get; set; }

        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public static int NewsCount
        {
            get
            {
                // The cached dictionary is keyed by person id, so each user keeps their own count;
                // on a miss GetNewsCount is called with that id.
                return CacheUtil.GetOrCreateCachedDictionaryItem<int, int>(
                    cacheId: nameof(NewsCount),
                    index: PersonPrincipal.CurrentPersonId,
                    itemCreator: GetNewsCount,
                    cacheExpiration: TimeSpan.FromMinutes(CacheMinutes));
            }
            set
            {
                // Overwrites the cached value for the current person and restarts its ten minute
                // lifetime.
                CacheUtil.UpdateOrCreateCachedDictionaryItem<int, int>(nameof(NewsCount), PersonPrincipal.CurrentPersonId, value, TimeSpan.FromMinutes(CacheMinutes));
            }
        }

        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public static int UnreadNewsCount
        {
            get
            {
                return CacheUtil.GetOrCreateCachedDictionaryItem<int, int>(
                    cacheId: nameof(UnreadNewsCount),
                    index: PersonPrincipal.CurrentPersonId,
                    itemCreator: GetUnreadNewsCount,
                    cacheExpiration: TimeSpan.FromMinutes(CacheMinutes));
            }
            set
            {
                CacheUtil.UpdateOrCreateCachedDictionaryItem(nameof(UnreadNewsCount), PersonPrincipal.CurrentPersonId, value, TimeSpan.FromMinutes(CacheMinutes));
            }
        }

        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public static NewsToShow LatestImportantNews
        {
            get
            {
                return CacheUtil.GetOrCreateCachedDictionaryItem<int, NewsToShow>(
                    cacheId: nameof(LatestImportantNews),
                    index: PersonPrincipal.CurrentPersonId,
                    itemCreator: GetOldestUnreadImportantNews,
                    cacheExpiration: TimeSpan.FromMinutes(CacheMinutes));
            }
            set
            {
                CacheUtil.UpdateOrCreateCachedDictionaryItem(nameof(LatestImportantNews), PersonPrincipal.CurrentPersonId, value, TimeSpan.FromMinutes(CacheMinutes));
            }
        }

        public static void DeleteNewsCache()
        {
            CacheUtil.RemoveItem(nameof(NewsToShow.LatestImportantNews));
            CacheUtil.RemoveItem(nameof(NewsToShow.UnreadNewsCount));
            CacheUtil.RemoveItem(nameof(NewsToShow.NewsCount));
        }

        public static void UpdateCachedValues(IEnumerable<NewsToShow> newsToShow = null)
        {
            // Loads the list once when none is passed, so all three cached values come from the
            // same data instead of three separate calls to Get.
            newsToShow = newsToShow ?? NewsToShow.Get(PersonPrincipal.CurrentPersonId);
            NewsToShow.UnreadNewsCount = GetUnreadNewsCount(newsToShow);
            NewsToShow.NewsCount = GetNewsCount(newsToShow);
            NewsToShow.LatestImportantNews = GetOldestUnreadImportantNews(newsToShow);
        }

        private static NewsToShow GetOldestUnreadImportantNews(int personId)
        {
            return GetOldestUnreadImportantNews(Get(personId));
        }

        /// <summary>
        /// Picks unread important news with the lowest Order, and with equal Order the earliest
        /// CreatedDate; for Order 1 and 2 the one with Order 1 wins. Gives null when nothing
        /// matches.
        /// </summary>
        private static NewsToShow GetOldestUnreadImportantNews(IEnumerable<NewsToShow> news)
        {
            return news
                .Where(n => n.Important && n.Read == false)
                .OrderBy(n => n.Order)
                .ThenBy(n => n.CreatedDate)
                .FirstOrDefault();
        }

        private static int GetUnreadNewsCount(IEnumerable<NewsToShow> news)
        {
            // Read is false for news the person has not opened; for four items with one read this
            // gives 3.
            return news.Where(m => m.Read == false).Count();
        }

        private static int GetUnreadNewsCount(int personId)
        {
            return GetUnreadNewsCount(Get(PersonPrincipal.CurrentPersonId));
        }

        private static int GetNewsCount(IEnumerable<NewsToShow> news)
        {
            return news.Count();
        }

        private static int GetNewsCount(int personId)
        {
            return GetNewsCount(Get(PersonPrincipal.CurrentPersonId));
        }

        /// <summary>
        /// Reads the news a person may see from the current database and, under multitenancy, adds
        /// news that other providers publish to tenants; sorting happens only in that multitenant
        /// case.
        /// </summary>
        public static IEnumerable<NewsToShow> Get(int personId)
        {
            // get data from master db with news specific for all tenants
            // get all data from all tenants

            var currentTenant = Multitenant.GetCurrentTenant(HttpContextExtensions.GetDnsSafeHost());
            // Null when no tenant matches the host; the value goes to the stored procedure and to
            // the per-provider read mark join.
            int? currentTenantId = currentTenant?.Id;

            IEnumerable<NewsToShow> news;
            int localeId = PersonPrincipal.CurrentPerson.LocaleId();
            bool isOnlyRequester = PersonPrincipal.CurrentPerson.IsOnlyRequester();
            // Translated text is used only when the feature is both activated and enabled and the
            // reader is only a requester.
            bool isTranslationsActivated = ActivationHelper.IsAutomaticContentTranslationActivated && DbProperty.AutomaticContentTranslation_Enabled;

            using (ScopeInfo scopeInfo = ConnectionScope.Get())
            {
                // The stored procedure's rows go into a temporary table first so they can be
                // left-joined to NewsLoc for the reader's locale. A translation is used when the
                // flags hold and a NewsLoc row exists; IsAutomaticallyTranslated is then 1,
                // otherwise 0 and the original text is kept, with missing text turned into an
                // empty string.
                string query = @"CREATE TABLE #currentNews (
	                [id] [int] NOT NULL,
	                [CreatedDate] [datetime] NULL,
	                [Subject] [nvarchar](max) NULL,
	                [Text] [nvarchar](max) NULL,
	                [HtmlText] [nvarchar](max) NULL,
	                [Active] [bit] NULL,
				    [Order] [int] NULL,
				    [ShowEndDate] [datetime] NULL,
				    [Important] [bit] NULL,
				    [sPerson] [nvarchar](max),
				    [ShowToCurrentPerson] [bit],
				    [Read] [Bit],
                    [LocaleId] [int] NULL,
				    [ProviderId] [int]
                );
                INSERT #currentNews EXECUTE Internal.spNewsForPerson @personId, @currentTenantId;
                
                SELECT N.[id],
				N.[CreatedDate],
				CASE
					WHEN @isTranslationsActivated = 1 AND @isOnlyRequester = 1 AND NLoc.[NewsId] IS NOT NULL THEN NLoc.[Subject]
					ELSE N.[Subject] COLLATE SQL_Latin1_General_CP1_CS_AS
				END AS [Subject],
				CASE
					WHEN @isTranslationsActivated = 1 AND @isOnlyRequester = 1 AND NLoc.[NewsId] IS NOT NULL THEN ISNULL(NLoc.[Text] COLLATE SQL_Latin1_General_CP1_CS_AS, '')
					ELSE ISNULL(N.[Text] COLLATE SQL_Latin1_General_CP1_CS_AS, '')
				END AS [Text],
                CASE
					WHEN @isTranslationsActivated = 1 AND @isOnlyRequester = 1 AND NLoc.[NewsId] IS NOT NULL THEN ISNULL(NLoc.[HtmlText], '')
					ELSE ISNULL(N.[HtmlText] COLLATE SQL_Latin1_General_CP1_CS_AS, '')
				END AS [HtmlText],
                    N.[Active], N.[Order],
                    N.[ShowEndDate], N.[Important], N.[sPerson], N.[ShowToCurrentPerson],
                    N.[Read], N.[ProviderId],
                    NLoc.Text AS DescriptionLoc,
                    CASE
                        WHEN @isTranslationsActivated = 1 AND @isOnlyRequester = 1 AND NLoc.NewsId IS NOT NULL THEN 1
                        ELSE 0
                    END AS IsAutomaticallyTranslated
                FROM #currentNews N
                LEFT JOIN NewsLoc NLoc ON NLoc.NewsId = N.id AND NLoc.LocaleId = @localeId

                drop table #currentNews
                ";

                news = scopeInfo.Connection.Query<NewsToShow>(
                    sql: query,
                    param: new { personId, currentTenantId, localeId, isOnlyRequester, isTranslationsActivated },
                    transaction: scopeInfo.Transaction);
            }

            // Only signed-in persons with a positive id get news from other tenants.
            if (Multitenant.IsEnabled && personId > 0)
            {
                foreach (var provider in Multitenant.AllProviders)
                {
                    // The current tenant's news already came from the query above, so it is
                    // skipped here to avoid duplicates.
                    if (provider.Id == currentTenantId) continue;

                    using (var conTenant = new SqlConnection(provider.ConnectionString))
                    {
                        conTenant.Open();
                        // Takes news published to tenants that has no end date or ends after the
                        // current UTC time. Read is 1 when a NewsRead row exists for this person
                        // and the current tenant. A translation is joined only when the news is
                        // written in another locale than the reader's, and ProviderId is set to
                        // the provider it came from.
                        var newsFromProvider = conTenant.Query<NewsToShow>(sql: @"select
	                            N.id,
                                N.CreatedDate,
                                CASE
					                WHEN @isTranslationsActivated = 1 AND @isOnlyRequester = 1 AND NLoc.[NewsId] IS NOT NULL THEN NLoc.[Subject]
					                ELSE N.[Subject] COLLATE SQL_Latin1_General_CP1_CS_AS
				                END AS [Subject],
	                            CASE
					                WHEN @isTranslationsActivated = 1 AND @isOnlyRequester = 1 AND NLoc.[NewsId] IS NOT NULL THEN ISNULL(NLoc.[Text], '')
					                ELSE ISNULL(N.[Text] COLLATE SQL_Latin1_General_CP1_CS_AS, '')
				                END AS [Text],
                                CASE
					                WHEN @isTranslationsActivated = 1 AND @isOnlyRequester = 1 AND NLoc.[NewsId] IS NOT NULL THEN ISNULL(NLoc.[HtmlText], '')
					                ELSE ISNULL(N.[HtmlText] COLLATE SQL_Latin1_General_CP1_CS_AS, '')
				                END AS [HtmlText],
	                            N.[Order],
	                            N.ShowEndDate,
	                            N.Important,
                                @providerId as ProviderId,
                                CASE WHEN NR.id IS NULL THEN 0 ELSE 1 END as [Read],
                                CASE
                                    WHEN @isTranslationsActivated = 1 AND @isOnlyRequester = 1 AND NLoc.NewsId IS NOT NULL THEN 1
                                    ELSE 0
                                END AS IsAutomaticallyTranslated
                            from News N
                            left join NewsRead NR on NR.NewsId = N.id and NR.PersonId = @personId and TenantId = @currentTenantId
                            left join NewsLoc NLoc on NLoc.NewsId = N.id and NLoc.LocaleId = @localeId AND N.LocaleId != @localeId
                            where N.PublishToTenants = 1 
	                            and (N.ShowEndDate > GETUTCDATE() or N.ShowEndDate is null)",
                            param: new { providerId = provider.Id, currentTenantId, personId, localeId, isOnlyRequester, isTranslationsActivated });
                        news = news.Concat(newsFromProvider);
                    }
                }

                // Unread news sorts first because false orders before true, then by Order
                // ascending, then by latest ShowEndDate first.
                news = news.OrderBy(n => n.Read)
                    .ThenBy(n => n.Order)
                    .ThenByDescending(n => n.ShowEndDate);
            }

            return news;
        }

        /// <summary>
        /// Starts at -1 and is filled from the ProviderId column of each query.
        /// </summary>
        public int ProviderId { get; set; } = -1;
    }
}
