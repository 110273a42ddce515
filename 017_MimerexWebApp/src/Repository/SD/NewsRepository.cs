/*
 * Reads news items from SQL Server with Dapper and returns them as tile models or requester search
 * suggestions. Three methods query the current tenant through the shared ConnectionScope, so they
 * run on its connection and transaction. One fans out to every other tenant's database. Each query
 * can swap in a localized subject and text from NewsLoc when the requested locale differs from the
 * item's own. The two section-aware queries also work out, per item, whether the given person may
 * see it.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.Global.Connection;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.RequesterSearch;
using Mimerex.WebApp.Repository.SD.Interfaces;
using Dapper;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.Global;

namespace Mimerex.WebApp.Repository.SD
{
    /// <summary>
    /// Holds no state, so concurrent calls share nothing but what ConnectionScope hands out.
    /// </summary>
    public class NewsRepository : INewsRepository
    {
        /// <summary>
        /// Returns at most top news tiles that are visible to personId in sectionId, ordered by
        /// Order and then newest first. When translate is true, text is taken from NewsLoc for
        /// localeId where such a row exists.
        /// </summary>
        public async Task<IEnumerable<BaseTileModel>> GetBySectionIdAsync(int sectionId, int personId, int localeId, bool translate, int top, CancellationToken cancellationToken = default)
        {
            // The scope supplies both the connection and the ambient transaction passed to the
            // command, so this read sees uncommitted work of the same scope.
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // An item with a single NewsHdSection row whose HdSectionId is null counts as
                // global. It is shown if ShowToRequesters is 1 and the person has SLA access to
                // any section without a removal date. Failing that, it is shown if the person is a
                // solver, operator or manager of such a section. A sectioned item needs one of its
                // own sections to pass the same checks. Example: with sections 3 and 5,
                // ShowToRequesters 1 and SLA access to 5, the count is 1, so the item is shown.
                // The hds join keeps only rows for @sectionId or a null section.
                string sql = @"select
top (@top)  * 
from
( select 
    N.id Id,
    N.CreatedDate,
    CASE
        WHEN @translate = 1 THEN COALESCE(NLoc.[Subject], N.[Subject])
        ELSE N.[Subject]
    END AS Name,
    CASE
        WHEN @translate = 1 THEN COALESCE(NLoc.Text, N.[Text], '')
        ELSE N.[Text]
    END AS Description,
    cast(case when ISNULL(N.ShowEndDate, GETUTCDATE()) >= GETUTCDATE() then 1 else 0 end as bit) Active,
    case when NR.FirstDisplayed is not null then 1 else 0 end as Displayed,
    N.[Order],
    N.ShowEndDate,
    P.sPerson,
    cast(case when (select count(*) from NewsHdSection where NewsId = N.id and HdSectionId is null) = 1 then 
        case when (
				select count(*) from tHdSection S where N.ShowToRequesters = 1 and S.iHdSectionId in 
					(	
						select iHdSectionId 
							from 
							vSlaAccess 
							left join tHdSection HDS on HDS.iHdSectionId = liSlaAccessHdSectionId
						where HDS.dHdSectionRemoved is null and liSlaAccessPersonId = @personId
						)) > 0 then 1 else
			case 
				when (select count(ST.iHdSectionId) from (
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
        					from HdSectionManager) ST
        						left join tHdSection HDS on HDS.iHdSectionId = ST.iHdSectionId
        						where HDS.dHdSectionRemoved is null and ST.iPersonId = @personId) > 0
        	then 1 else 0  end  end
        	else 	case 
				when (
				select count(*) from NewsHdSection where NewsId = N.id and N.ShowToRequesters = 1 and HdSectionId in 
					(	
						select iHdSectionId 
							from 
							vSlaAccess 
							left join tHdSection HDS on HDS.iHdSectionId = liSlaAccessHdSectionId
						where HDS.dHdSectionRemoved is null and liSlaAccessPersonId = @personId
						)) > 0 then 1 else
			case 
				when (
					select count(*) from NewsHdSection where NewsId = N.id and HdSectionId in 
					(
						select ST.iHdSectionId
							from
						(
						select HdSectionId iHdSectionId, PersonId iPersonId from HdSectionSolver
							union
						select HdSectionId iHdSectionId, PersonId iPersonId from vHdSectionOperator
							union
						select HdSectionId iHdSectionId, PersonId iPersonId from HdSectionManager
						) ST
						left join tHdSection HDS on HDS.iHdSectionId = ST.iHdSectionId
						where HDS.dHdSectionRemoved is null and ST.iPersonId = @personId
					)
				) > 0 then 1 else 0 end end end as bit)
			ShowToCurentPerson,
			case
				when @translate = 1 AND NLoc.NewsId is not null then 1
				else 0
			end as IsAutomaticallyTranslated
	from News N
	left join tPerson P on P.iPersonId = N.CreatedByPersonId
	left join NewsHdSection hds on hds.NewsId = N.id
    left join NewsRead NR on N.id = NR.NewsId AND NR.PersonId = @personId
	left join NewsLoc NLoc on NLoc.NewsId = N.id and NLoc.LocaleId = @localeId and N.LocaleId != @localeId
	where (N.ShowEndDate > GETUTCDATE() or N.ShowEndDate is null) 
	and (hds.HdSectionId = @sectionId or hds.HdSectionId is null)
)A
where A.ShowToCurentPerson = 1
order by A.[Order], A.[CreatedDate] desc";

                // Anonymous-object property names must match the @ parameters in the SQL text, and
                // result columns map onto BaseTileModel by alias.
                return await scope.Connection.QueryAsync<BaseTileModel>(new CommandDefinition(sql, new { sectionId, personId, localeId, translate, top }, scope.Transaction, cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Returns suggestions for the current person. With mainPage, no text filter is applied and
        /// unread items come first; otherwise items are filtered by query and sorted by name.
        /// </summary>
        async public Task<IEnumerable<RequesterSearchProviderItemsModel>> SuggestNewsAsync(string query, int personId, int localeId, int top, bool mainPage, bool isTranslationsActivated, CancellationToken cancellationToken = default)
        {
            // The 1=1 default leaves the outer where clause valid when no text filter is added.
            string whereClause = " 1=1";
            if (!mainPage)
            {
                if (isTranslationsActivated)
                {
                    // The fragments from StringLib.LikeFilterWoDiacritics are concatenated into
                    // the SQL text, not bound as parameters. The three later calls pass "OR", and
                    // all four sit after a 1 = 1 term inside parentheses. NLoc columns are
                    // searched only here, since NLoc is null unless translations are on and a
                    // matching row exists.
                    whereClause = string.Format(" (1 = 1 {0} {1} {2} {3})", StringLib.LikeFilterWoDiacritics("N.Subject", query), StringLib.LikeFilterWoDiacritics("N.Text", query, "OR"), StringLib.LikeFilterWoDiacritics("NLoc.Subject", query, "OR"), StringLib.LikeFilterWoDiacritics("NLoc.Text", query, "OR"));
                }
                else
                {
                    whereClause = string.Format(" (1 = 1 {0} {1})", StringLib.LikeFilterWoDiacritics("N.Subject", query), StringLib.LikeFilterWoDiacritics("N.Text", query, "OR"));
                }
            }

            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // Unlike GetBySectionIdAsync, the role union here also includes
                // vHdSectionExceptionalSolver. The end-date check is applied on the outer query,
                // and DISTINCT removes duplicate projected rows before TOP.
                string sql = @"select DISTINCT TOP (@top) * 
                    from
                    ( select 
                        N.id Id,
                        CASE
                            WHEN @isTranslationsActivated = 1 THEN COALESCE(NLoc.Subject, N.[Subject])
                            ELSE N.[Subject]
                        END AS Name,
                        CASE
                            WHEN @isTranslationsActivated = 1 THEN COALESCE(NLoc.Text, N.[Text], '')
                            ELSE N.[Text]
                        END AS Description,
                        cast(case when ISNULL(N.ShowEndDate, GETUTCDATE()) >= GETUTCDATE() then 1 else 0 end as bit) Active,
                        N.ShowEndDate,
                        N.CreatedDate,
                        N.[Order],
                        case when NR.FirstDisplayed is not null then 1 else 0 end as Displayed,
                        cast(case when (select count(*) from NewsHdSection where NewsId = N.id and HdSectionId is null) = 1 then 
                        case when (
								select count(*) from tHdSection S where N.ShowToRequesters = 1 and S.iHdSectionId in 
									(	
										select iHdSectionId 
											from 
											vSlaAccess 
										 left join tHdSection HDS on HDS.iHdSectionId = liSlaAccessHdSectionId
										where HDS.dHdSectionRemoved is null and liSlaAccessPersonId = @person
									 )) > 0 then 1 else
							case 
								when (select count(ST.iHdSectionId) from (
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
        						                where HDS.dHdSectionRemoved is null and ST.iPersonId = @person) > 0
        	                then 1 else 0  end  end
        	                else 	case 
								when (
								select count(*) from NewsHdSection where NewsId = N.id and N.ShowToRequesters = 1 and HdSectionId in 
									(	
										select iHdSectionId 
											from 
											vSlaAccess 
										 left join tHdSection HDS on HDS.iHdSectionId = liSlaAccessHdSectionId
										where HDS.dHdSectionRemoved is null and liSlaAccessPersonId = @person
									 )) > 0 then 1 else
							case 
								when (
									select count(*) from NewsHdSection where NewsId = N.id and HdSectionId in 
									(
										select ST.iHdSectionId
											from
										(
										select HdSectionId iHdSectionId, PersonId iPersonId from HdSectionSolver
											union
										select HdSectionId iHdSectionId, PersonId iPersonId from vHdSectionOperator
											union
										select HdSectionId iHdSectionId, PersonId iPersonId from HdSectionManager
                                            union
							            select SectionId iHdSectionId, PersonId iPersonId from vHdSectionExceptionalSolver
										) ST
										left join tHdSection HDS on HDS.iHdSectionId = ST.iHdSectionId
										where HDS.dHdSectionRemoved is null and ST.iPersonId = @person
									)
								) > 0 then 1 else 0 end end end as bit)
							ShowToCurentPerson,
							case
								when @isTranslationsActivated = 1 AND NLoc.NewsId is not null then 1
								else 0
							end as IsAutomaticallyTranslated
                    from News N
                    left join NewsRead NR on N.id = NR.NewsId AND NR.PersonId = @person
                    left join NewsLoc NLoc on NLoc.NewsId = N.id and NLoc.LocaleId = @localeId and N.LocaleId != @localeId
                    where " + whereClause + @"
                    )A
                    where A.ShowToCurentPerson = 1 AND (A.ShowEndDate > GETUTCDATE() or A.ShowEndDate is null)";

                // The ORDER BY is appended after the subquery text is built, so TOP picks rows by
                // this order.
                if (mainPage)
                {
                    // Displayed is 0 for items with no NewsRead.FirstDisplayed for the person, so
                    // unread items sort first, then by Order, then newest.
                    sql = sql + " order by A.Displayed asc, A.[Order] asc, A.CreatedDate desc";
                }
                else
                {
                    sql = sql + "order by A.Name";
                }

                // @person is bound from PersonPrincipal.CurrentPersonId, the value every
                // visibility subquery in this SQL compares against.
                return await scope.Connection.QueryAsync<RequesterSearchProviderItemsModel>(new CommandDefinition(sql, new { person = PersonPrincipal.CurrentPersonId, top, localeId, isTranslationsActivated }, scope.Transaction, cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Loads suggestion rows for given news ids without any visibility or end-date filter, with
        /// Displayed fixed at 0 and no ordering.
        /// </summary>
        async public Task<IEnumerable<RequesterSearchProviderItemsModel>> SuggestNewsByIdsAsync(IEnumerable<int> ids, int localeId, bool isTranslationsActivated, CancellationToken cancellationToken = default)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // Active is 1 when ShowEndDate is null or not yet past, and 0 otherwise. Such rows
                // are still returned, because nothing here filters on it.
                string sql = @"
select DISTINCT
    N.id AS Id,
    CASE
        WHEN @isTranslationsActivated = 1 THEN COALESCE(NLoc.Subject, N.[Subject])
        ELSE N.[Subject]
    END AS Name,
    CASE
        WHEN @isTranslationsActivated = 1 THEN COALESCE(NLoc.Text, N.[Text], '')
        ELSE N.[Text]
    END AS Description,
    cast(case when ISNULL(N.ShowEndDate, GETUTCDATE()) >= GETUTCDATE() then 1 else 0 end as bit) Active,
    N.ShowEndDate,
    N.CreatedDate,
    N.[Order],
    0 as Displayed,
    case
        when @isTranslationsActivated = 1 AND NLoc.NewsId is not null then 1
        else 0
    end as IsAutomaticallyTranslated
from News N
left join NewsLoc NLoc on NLoc.NewsId = N.id and NLoc.LocaleId = @localeId and N.LocaleId != @localeId
where N.id IN @ids
";
                // Dapper expands the ids sequence in IN @ids into one parameter per element.
                return await scope.Connection.QueryAsync<RequesterSearchProviderItemsModel>(new CommandDefinition(sql, new { localeId, isTranslationsActivated, ids }, scope.Transaction, cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Collects news that other tenants published to tenants, searching each tenant database in
        /// turn and tagging every row with that tenant's provider id.
        /// </summary>
        async public Task<IEnumerable<RequesterSearchProviderItemsModel>> SuggestTenantNewsAsync(string query, int personId, int localeId, bool mainPage, bool isTranslationsActivated, CancellationToken cancellationToken = default)
        {
			// The current tenant is resolved from the request host, and its id is used to skip its
			// own database below.
			int currentTenant = Multitenant.GetCurrentTenant(HttpContextExtensions.GetDnsSafeHost()).Id;
            // Starts empty, so with no other tenants, an empty sequence is returned.
            IEnumerable<RequesterSearchProviderItemsModel> list = new List<RequesterSearchProviderItemsModel>();
			foreach (var tenant in Multitenant.AllProviders)
			{
                // Skips the current tenant, whose news the other suggestion methods already read
                // through the scoped connection.
                if (tenant.Id == currentTenant)
                    continue;
                // Each tenant gets its own connection, opened and disposed inside the loop,
                // outside ConnectionScope and its transaction. Queries therefore run one tenant
                // after another.
                using (var connection = new SqlConnection(tenant.ConnectionString))
				{
					connection.Open();

					// Only items with PublishToTenants = 1 that have not passed ShowEndDate are
					// read. There is no section-visibility check, TOP or ORDER BY. @providerId is
					// echoed back as ProviderId so callers know which tenant each row came from.
					string sql = @"select
	                                    N.id as Id,
                                        CASE
                                            WHEN @isTranslationsActivated = 1 THEN COALESCE(NLoc.Subject, N.[Subject])
                                            ELSE N.[Subject]
                                        END AS Name,
                                        CASE
                                            WHEN @isTranslationsActivated = 1 THEN COALESCE(NLoc.Text, N.[Text], '')
                                            ELSE N.[Text]
                                        END AS Description,
                                        case when NR.FirstDisplayed is not null then 1 else 0 end as Displayed,
                                        N.CreatedDate,
                                        case
								            when @isTranslationsActivated = 1 AND NLoc.NewsId is not null then 1
								            else 0
							            end as IsAutomaticallyTranslated,
                                        N.[Order],
                                        @providerId as ProviderId
                                    from News N
                                    left join NewsRead NR on N.id = NR.NewsId AND NR.PersonId = @personId
                                    left join NewsLoc NLoc on NLoc.NewsId = N.id and NLoc.LocaleId = @localeId and N.LocaleId != @localeId
                                    where N.PublishToTenants = 1 
	                                    and (N.ShowEndDate > GETUTCDATE() or N.ShowEndDate is null)";
                    // Adds the same LIKE fragments as SuggestNewsAsync, joined with "and" onto the
                    // fixed where clause. With mainPage, every published, unexpired item is
                    // returned.
                    if (!mainPage)
                    {
                        if (isTranslationsActivated)
                        {
                            sql += string.Format(" and (1 = 1 {0} {1} {2} {3})", StringLib.LikeFilterWoDiacritics("N.Subject", query), StringLib.LikeFilterWoDiacritics("N.Text", query, "OR"), StringLib.LikeFilterWoDiacritics("NLoc.Subject", query, "OR"), StringLib.LikeFilterWoDiacritics("NLoc.Text", query, "OR"));
                        }
                        else
                        {
                            sql += string.Format(" and (1 = 1 {0} {1})", StringLib.LikeFilterWoDiacritics("N.Subject", query), StringLib.LikeFilterWoDiacritics("N.Text", query, "OR"));
                        }
                    }

					// Each tenant's query is awaited before its connection is disposed. Concat
					// chains the results in provider order.
					list = list.Concat(await connection.QueryAsync<RequesterSearchProviderItemsModel>(new CommandDefinition(sql, new { personId, providerId = tenant.Id, localeId, isTranslationsActivated}, cancellationToken: cancellationToken)));
				}
			}

			// The result is the chained sequence across all other tenants, in the order they were
			// queried.
			return list;
		}
    }
}
