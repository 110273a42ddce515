/*
 * Loads the news tiles for a service section and the total count of news visible there. The
 * constructor turns a null id into section 0, fills NewsList through GetAllNews and then
 * AllNewsCount through GetAllNewsCountForSection. Each of these methods opens its own
 * ConnectionScope and runs a query that filters news by the current person's access. The list is
 * capped by a configurable property and the count is not, so AllNewsCount can be larger than
 * NewsList.Count.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.RequesterSearch;
using Dapper;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Models
{
    public class NewsFAQSet
    {
        #region properties

        public List<RequesterSearchProviderItemsModel> NewsList { get; set; }
        public int SectionId { get; set; }

        public int AllNewsCount { get; set; }
        #endregion

        #region ctor
        /// <summary>
        /// A null id becomes SectionId 0, and both queries then keep rows whose NewsHdSection
        /// section is 0 or null.
        /// </summary>
        public NewsFAQSet(int? id)
        {
            this.id = id;
            this.SectionId = id.HasValue ? id.Value : 0;
            NewsList = GetAllNews(this.SectionId);

            // The count comes from a separate query without the TOP cap, so it is not derived from
            // NewsList.
            AllNewsCount = GetAllNewsCountForSection(this.SectionId);
        }

        #endregion
        #region public

        /// <summary>
        /// Keeps the constructor argument as given, including null, while SectionId holds 0 in that
        /// case.
        /// </summary>
        private int? id = null;


        /// <summary>
        /// Static, so callers can fetch tiles for a section without building a NewsFAQSet; tiles
        /// come back ordered by ascending Order, then newest CreatedDate first.
        /// </summary>
        public static List<RequesterSearchProviderItemsModel> GetAllNews(int id)
        {
            List<RequesterSearchProviderItemsModel> NewsList = new();

            // The query runs on this scope's connection and transaction, and the scope is disposed
            // when the block ends.
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // TOP uses the ServiceDesk.ServiceCatalogue.NewsCount property, or 3 when no such
                // property row exists. Name and Description use the NewsLoc text for the person's
                // locale when translation is active and the news is in another locale, falling
                // back to the original. ShowToCurentPerson is 1 for news with exactly one
                // null-section row when the person has SLA access to a live section and
                // ShowToRequesters is set, or solves, operates or manages a live section;
                // otherwise the same checks run against the news item's own sections.
                string qry = @"select
top (select case
	when (select count(*) from tProperty where sProperty = 'ServiceDesk.ServiceCatalogue.NewsCount') = 0
	then  3
	else (select iPropertyValue from tProperty where sProperty = 'ServiceDesk.ServiceCatalogue.NewsCount')
	end as KnowledgeCount)  * 
from
( select 
    N.id Id,
    N.CreatedDate,
    CASE
        WHEN @isTranslationsActivated = 1 THEN COALESCE(NLoc.[Subject], N.[Subject])
        ELSE N.[Subject]
    END AS Name,
    CASE
        WHEN @isTranslationsActivated = 1 THEN COALESCE(NLoc.Text, N.[Text], '')
        ELSE N.[Text]
    END AS Description,
    cast(case when ISNULL(N.ShowEndDate, GETUTCDATE()) >= GETUTCDATE() then 1 else 0 end as bit) Active,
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
				when @isTranslationsActivated = 1 AND NLoc.NewsId is not null then 1
				else 0
			end as IsAutomaticallyTranslated
	from News N
	left join tPerson P on P.iPersonId = N.CreatedByPersonId
	left join NewsHdSection hds on hds.NewsId = N.id
	left join NewsLoc NLoc on NLoc.NewsId = N.id and NLoc.LocaleId = @localeId and N.LocaleId != @localeId
	where (N.ShowEndDate > GETUTCDATE() or N.ShowEndDate is null) 
	and (hds.HdSectionId = @sectionId or hds.HdSectionId is null)
)A
where A.ShowToCurentPerson = 1
order by A.[Order], A.[CreatedDate] desc";
                // Dapper maps the columns to RequesterSearchProviderItemsModel by name; sectionId
                // is the method argument, and the person, locale and translation flag come from
                // PersonPrincipal and ActivationHelper.
                var news = scope.Connection.Query<RequesterSearchProviderItemsModel>(qry,
                    new { sectionId = id, personId = PersonPrincipal.CurrentPersonId, localeId = PersonPrincipal.CurrentPerson.LocaleId(), isTranslationsActivated = ActivationHelper.IsAutomaticContentTranslationActivated },
                transaction: scope.Transaction);

                // On an empty result the loop is skipped and the empty list is returned.
                if (news.Any())
                    foreach (var n in news)
                    {
                        // A positive ProviderId links the tile to the provider news route with
                        // that provider id; any other value links to the local ShowNews page.
                        if (n.ProviderId > 0)
                        {
                            n.Url = UrlHelper.Content("~/ProviderNews", new { id = n.Id, tpId = n.ProviderId, providedType = string.Empty });
                        }
                        else
                        {
                            n.Url = UrlHelper.Content("~/News/ShowNews", new { id = n.Id, tempn = string.Empty });
                        }
                        // Every returned tile has its icon hidden and is typed as news before it
                        // is added to the list.
                        n.HideIcon = true;
                        n.Type = TileType.News;
                        NewsList.Add(n);
                    }
            }

            return NewsList;
        }

        /// <summary>
        /// Applies the same visibility rules as GetAllNews, but with no TOP cap and no translation,
        /// and binds only sectionId and personId.
        /// </summary>
        private int GetAllNewsCountForSection(int sectionId)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // The visibility subquery is evaluated over all news first; the NewsHdSection
                // join, the expiry test and the section filter are applied to its rows afterwards,
                // and count(*) counts the joined rows.
                string qry = @"select count(*)
from
( select 
	N.id,
    N.CreatedDate,
	N.[Subject],
	ISNULL(N.[Text],'') [Text],
	cast(case when ISNULL(N.ShowEndDate, GETUTCDATE()) >= GETUTCDATE() then 1 else 0 end as bit) Active,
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
			ShowToCurentPerson
from News N
left join tPerson P on P.iPersonId = N.CreatedByPersonId
)A
left join NewsHdSection hds on hds.NewsId = A.id
where A.ShowToCurentPerson = 1 and (A.ShowEndDate > GETUTCDATE() or A.ShowEndDate is null)
and (hds.HdSectionId = @sectionId or hds.HdSectionId is null)";

                // count(*) always returns one row, so FirstOrDefault yields that count, which is 0
                // when nothing matches.
                int result = scope.Connection.Query<int>(qry,
                    new { sectionId = id, personId = PersonPrincipal.CurrentPersonId },
                    transaction: scope.Transaction).FirstOrDefault();
                return result;
            }
        }

        #endregion


    }
}
