/*
 * Reads news items and person records through Dapper within the database scope from
 * BaseRepository. Listing news first fills a temporary table from a stored procedure for the
 * current person and tenant. It then wraps that table in generated SQL that adds search, the OData
 * filter, similar-news ids and locale fallback, and loads attachments and converts dates. When
 * multitenancy is on, it appends news published from the other providers' databases, then counts,
 * orders and pages everything in memory. A separate query decides whether a person may see one
 * news item by matching its NewsHdSection rows against the sections the person holds a role in.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Context.DB;
using Mimerex.Global;
using Mimerex.Global.Connection;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Infrastructure.Helpers;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;
using Mimerex.RestApi.Repositories.Common;
using Mimerex.RestApi.Repositories.SD.Interfaces;
using Dapper;
using Dapper.Contrib.Extensions;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.RestApi.Repositories.SD
{
    public class NewsRepository : BaseRepository, INewsRepository
    {
        /// <summary>
        /// Gives access to the current request's host, which selects the current tenant; outside a
        /// web request its HttpContext is null.
        /// </summary>
        private IHttpContextAccessor contextAccessor;

        public NewsRepository(IDbContext dbContext,
            IHttpContextAccessor httpContextAccessor) : base(dbContext)
        {
            contextAccessor = httpContextAccessor;
        }

        /// <summary>
        /// Returns true when the news has exactly one NewsHdSection row with a null section and the
        /// person appears in any non-removed section through SLA access, solver, operator, manager
        /// or exceptional-solver rows. Otherwise it returns true when at least one of the news's
        /// sections is among the person's sections. For example, news linked only to sections 3 and
        /// 7 is visible to a person who solves section 7. An empty result gives false through
        /// FirstOrDefault.
        /// </summary>
        public bool HaveNewsAccess(int newsId, int userId)
        {
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<bool>(@"select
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
        where HDS.dHdSectionRemoved is null and ST.iPersonId = @personId)) > 0 then 1 else 0 end end as bit)", new { newsId, personId = userId }, scope.Transaction).FirstOrDefault();
            }
        }

        public async Task<IEnumerable<QueryResult<CurrentNews>>> GetByParamsAsync(ODataQueryParams prms, IEnumerable<int> similarNewsIds, CancellationToken cancellationToken)
        {
            // An empty wherePart makes BuildQuery create, fill and drop #currentNews in the same
            // batch, and joining it to News limits rows to those the stored procedure returned for
            // this person.
            var sql = BuildQuery(prms, "#currentNews n join News nt on n.id=nt.id", string.Empty, similarNewsIds);

            using (var scope = dbContext.GetScope())
            {
                // HTTP context je dostupný jen v požadavku z webu, z aplikace je null
                int? currentTenant = Multitenant.GetCurrentTenant(contextAccessor.HttpContext?.Request.Host.Value)?.Id;

                // Appends to the filter's own parameter collection rather than a copy, so the
                // filter must not already use these three names.
                var queryParams = prms.SqlFilter?.Params ?? new Dictionary<string, object>();
                // při dotazu do aplikace je personId null, to ale u aplikace nevadí
                queryParams.Add("personId", PersonPrincipal.CurrentPersonId);
                // A host that resolves to no tenant is sent as 0.
                queryParams.Add("currentTenantId", currentTenant.GetValueOrDefault());
                queryParams.Add("localeId", PersonPrincipal.CurrentPersonLocaleOrDefault);

                var currentNews = await scope.Connection.QueryAsync<CurrentNews>(new CommandDefinition(sql, queryParams, scope.Transaction, flags: CommandFlags.Buffered,
                    cancellationToken: cancellationToken));

                // Uses its own scope and only the ids read from the current database, so news
                // added by the provider loop below has no attachments.
                var attachments = await GetAttachments(currentNews);

                // Select is deferred, so Attachments is reassigned each time the sequence is
                // enumerated; the underlying objects are the same buffered instances each time.
                currentNews = currentNews.Select(n =>
                {
                    n.Attachments = attachments.Where(att => att.NewsId == n.Id);
                    return n;
                });

                // Runs before the provider loop, so only rows from the current database are
                // shifted to the person's time zone.
                if (PersonPrincipal.CurrentPersonTimezone != TimeZoneInfo.Utc && !prms.SkipTimeConversion)
                {
                    var tzProperties = ObjectExtensions.GetDateTimeOffsetProperties<CurrentNews>();
                    currentNews.ForAll(t => t.ConvertUtcDateTimeToLocal(tzProperties));
                }

                if (Multitenant.IsEnabled)
                {
                    using var providerEnum = Multitenant.AllProviders.GetEnumerator();
                    while (providerEnum.MoveNext())
                    { // stahuju ze všech poskytovatelů
                        // The current tenant's news already came through #currentNews, so reading
                        // it again here would duplicate it.
                        if (providerEnum.Current.Id == currentTenant)
                        { // ale ne ten aktuální, toho jsme si stáhli jako prvního
                            continue;
                        }
                        using var providerConnection = new SqlConnection(providerEnum.Current.ConnectionString);
                        providerConnection.Open();

                        // A non-empty wherePart drops the temp-table steps, because the other
                        // databases are read straight from News and keep only rows marked
                        // PublishToTenants whose end date is unset or still in the future.
                        sql = BuildQuery(prms, "News nt", "EXISTS (SELECT 1 FROM News pt WHERE pt.id = AllRows.id AND pt.PublishToTenants = 1) and (hideAfterDate > GETUTCDATE() or hideAfterDate is null) AND", similarNewsIds);

                        var rm = await providerConnection.QueryAsync<CurrentNews>(new CommandDefinition(sql, queryParams, scope.Transaction, flags: CommandFlags.Buffered,
                                        cancellationToken: cancellationToken));

                        // Concat is lazy, but every QueryAsync above is buffered, so the
                        // connection can be disposed at the end of the iteration.
                        currentNews = currentNews.Concat(rm);
                    }
                }

                // The total counts all merged rows before paging and is computed only when the
                // caller asked for a count.
                var ctx = new {
                    total = prms.Count ? (int?)currentNews.Count() : null, attachments
                };

                // Paging happens after merging all databases, so Skip and Top apply to the
                // combined list ordered by Order, with later end dates first within the same
                // Order.
                currentNews = currentNews
                    .OrderBy(n => n.Order)
                    .ThenByDescending(n => n.HideAfterDate)
                    .Skip(prms.Skip)
                    .Take(prms.Top);

                return currentNews.Select(n => new QueryResult<CurrentNews>
                {
                    Result = n,
                    Total = ctx.total
                });
            }
        }

        /// <summary>
        /// Loads document id, name and news id for every given news id through a temp table, so the
        /// id list does not have to be written into the SQL.
        /// </summary>
        private async Task<IEnumerable<AttachmentLink>> GetAttachments(IEnumerable<CurrentNews> news)
        {
            using (var scope = dbContext.GetScope())
            {
                var sql = @"
                    " + SqlQueryHelper.CreateAndFillTempTable("news", news.Select(n => n.Id)) + @"

                    select iDocumentId as Id, sDocument as Name, news.id as NewsId from tDocument d
                    join #news news on news.id = d.NewsId";

                var attachments = await scope.Connection.QueryAsync<AttachmentLink>(sql);

                return attachments;
            }
        }

        private string BuildQuery(IQueryParams queryParams, string fromPart, string wherePart, IEnumerable<int> similarNewsIds)
        {
            // The filter text is checked for this exact literal (case aside); when present,
            // translated text is not merged, so a filter for non-translated news compares original
            // rows.
            var noTransform = queryParams.SqlFilter?.Sql?.Contains("[isAutomaticallyTranslated] = cast(0 as bit)", StringComparison.OrdinalIgnoreCase) == true;

            var newsIdsTempTableName = String.Empty;
            var newsIdsCondition = String.Empty;
            // Similar-news ids are OR-ed after the search condition, so they are included even
            // when they fail the search, though the OData filter still applies to them.
            if (similarNewsIds.Any())
            {
                newsIdsTempTableName = SqlQueryHelper.CreateAndFillTempTable("newsIdsTemp", similarNewsIds);
                newsIdsCondition = " OR nt.id IN(SELECT id FROM #newsIdsTemp)";
            }

            // The translation is joined only when the news is written in another locale. For
            // example, news in locale 1 requested in locale 2 with a NewsLoc row takes its title
            // and text from NewsLoc, reports locale 2 and isAutomaticallyTranslated 1; news
            // already in locale 2 keeps its own text.
            var localeJoin = noTransform
                ? ""
                : "LEFT JOIN NewsLoc nloc ON nloc.NewsId = nt.id AND nloc.LocaleId = @localeId AND nt.LocaleId != @localeId";

            var subjectExpr  = noTransform ? "nt.Subject"         : "COALESCE(nloc.Subject, nt.Subject)";
            var textExpr     = noTransform ? "nt.Text"            : "COALESCE(nloc.Text, nt.Text)";
            var htmlExpr     = noTransform ? "nt.HtmlText"        : "COALESCE(nloc.HtmlText, nt.HtmlText)";
            var localExpr    = noTransform ? "nt.LocaleId"        : "CASE WHEN nloc.LocaleId IS NOT NULL THEN nloc.LocaleId ELSE nt.LocaleId END";
            // With noTransform set, every row reports isAutomaticallyTranslated as 0, which
            // matches the filter that triggered it.
            var autoTransExpr = noTransform ? "0"                 : "CASE WHEN nloc.NewsId IS NOT NULL THEN 1 ELSE 0 END";

            // The same column list is used inside the CTE and in the final select, so the OData
            // filter sees the aliased names such as title and isAutomaticallyTranslated.
            var selectColumns = $@"
        nt.id AS id, 
        {subjectExpr} AS title, 
        {textExpr} AS text,
        {htmlExpr} AS textHtml,
        nt.CreatedDate AS createdDate, 
        nt.ShowEndDate AS hideAfterDate, 
        nt.SentDate AS sentDate,
        nt.CreatedByPersonId AS createdByPersonId, 
        nt.ShowToRequesters AS isDisplayedToRequesters,
        nt.Important AS isImportant,
        {localExpr} AS localeId,
        {autoTransExpr} AS isAutomaticallyTranslated,
        nt.[Order]";

            // The CTE only picks ids after search and filtering; the outer select joins News and
            // the translation again to return the full rows.
            var sql = $@"
            {(string.IsNullOrEmpty(wherePart) ? GetTempTablePartBegin() : "")}
            {newsIdsTempTableName}

            WITH NewsIds AS 
            (
                SELECT id FROM
                (
	                SELECT * FROM
	                (
		                SELECT
                            {selectColumns}
                        FROM {fromPart}
                        {localeJoin}
                        WHERE {GetSearchPart(queryParams)} {newsIdsCondition}
	                ) AllRows WHERE {wherePart} {queryParams.SqlFilter?.Sql ?? "1=1"} 
                ) AllRowsFiltered
            )
            
            SELECT
                {selectColumns}
            FROM NewsIds nids
            JOIN News nt ON nids.id=nt.id
            {localeJoin}
            {(string.IsNullOrEmpty(wherePart) ? GetTempTablePartEnd() : "")}";

            return sql;
        }

        /// <summary>
        /// Without a search term it yields a condition that always holds. Otherwise it ORs
        /// StringLib.LikeFilterWoDiacritics conditions on subject, plain text and HTML text.
        /// </summary>
        private string GetSearchPart(IQueryParams queryParams)
        {
            var stm = " 1=1";

            if (!string.IsNullOrEmpty(queryParams.Search))
            {
                stm = string.Format(" (1 = 1 {0} {1} {2})",
                     StringLib.LikeFilterWoDiacritics("nt.Subject", queryParams.Search),
                     StringLib.LikeFilterWoDiacritics("nt.Text", queryParams.Search, "OR"),
                     StringLib.LikeFilterWoDiacritics("nt.HtmlText", queryParams.Search, "OR"));
            }
            return stm;
        }

        private string GetTempTablePartEnd()
        {
            // Ends the batch so #currentNews does not stay on the connection for later calls.
            return $@"drop table #currentNews";
        }

        private string GetTempTablePartBegin()
        {
            // INSERT ... EXECUTE maps by position, so these columns must follow the count and
            // order of the stored procedure's result set; @personId and @currentTenantId come from
            // the parameters added in GetByParamsAsync.
            return @"
                CREATE TABLE #currentNews (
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
                INSERT #currentNews EXECUTE Internal.spNewsForPerson @personId, @currentTenantId;";
        }
    }

    class PersonRepository : BaseRepository, IPersonRepository
    {
        public PersonRepository(IDbContext dbContext) : base(dbContext)
        { }
        /// <summary>
        /// Dapper.Contrib Get loads the row by its key within the current scope's transaction.
        /// </summary>
        public tPerson GetPersonById(int personId)
        {
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Get<tPerson>(personId,scope.Transaction);
            }
        }
        /// <summary>
        /// Matches the primary or second email case-insensitively among people without a removal
        /// date. Single throws InvalidOperationException on no match or several matches, and that
        /// is caught, so both cases return null.
        /// </summary>
        public tPerson GetByEmailUnique(string email)
        {
            tPerson person = null;
            try
            {
                using (var scope = dbContext.GetScope())
                {
                    person = scope.Connection.Query<tPerson>(@"
                            SELECT * 
                            FROM tPerson 
                            WHERE dPersonRemoved IS NULL AND 
                                (LOWER(sPersonEmail) = LOWER(@email) OR LOWER(Email2) = LOWER(@email))
                            ", new { email }, scope.Transaction).Single();
                }
            }
            catch (InvalidOperationException) { }

            return person;
        }

    }
}
