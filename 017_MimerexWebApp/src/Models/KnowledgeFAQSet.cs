/*
 * Builds the knowledge tiles shown for one section. It reads a configured tile limit and loads up
 * to that many published articles the current person can read. When an external knowledge base is
 * active, the end of that list is replaced with external articles. Otherwise it records how many
 * published articles the section has in total. All the work runs in the constructor, and each
 * database step opens its own connection scope.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Article;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Service.SD.Interfaces;
using Dapper;

namespace Mimerex.WebApp.Models
{
    public class KnowledgeFAQSet
    {
        public List<BaseTileModel> KnowledgesList { get; set; }
        public int SectionId { get; set; }
        public int AllKnowledgeCount { get; set; }
        public bool ExternalKnowledgeBaseActive { get; set; }

        /// <summary>
        /// Returns at most maxCount tiles, ordered by article order, then newest modified, then
        /// newest created; each tile gets a Knowledge link, the Knowledge tile type and a hidden
        /// icon.
        /// </summary>
        public static List<BaseTileModel> GetAllPublishedKnowledges(int id, int maxCount)
        {
            List<BaseTileModel> knowledgeList = new List<BaseTileModel>();
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // A translated name and annotation are joined only when automatic translation is
                // on and the article's locale differs from the person's. ISNULL falls back to the
                // article's own text, and IsAutomaticallyTranslated is 1 exactly when a
                // translation row matched.
                string query = @"select top (@maxCount)
                                ta.iArticleId Id,
                                ISNULL(al.[Name], ta.sArticle) [Name],
                                ISNULL(al.Annotation, ta.mArticleAnnotation) [Description],
                                ta.[Order],
                                ta.dArticleModified,
                                ta.dArticleCreated,
							    case
								    when al.ArticleId is not null then 1
								    else 0
							    end as IsAutomaticallyTranslated
                            from vKnowledgeRead KR
                            left join tArticle ta on ta.iArticleId = KR.ArticleId
                            LEFT JOIN ArticleLoc al ON al.ArticleId = ta.iArticleId AND al.LocaleId = @localeId AND @translate = 1 AND ta.LocaleId != @localeId
                            where KR.SectionId = @sectionId
                                and KR.PersonId = @personId
                                and ta.Removed IS NULL
                                and ta.Published = 1
                            order by ta.[Order] ASC, ta.dArticleModified DESC, ta.dArticleCreated DESC";

                var knowledge = scope.Connection.Query<BaseTileModel>(query, new
                {
                    sectionId = id,
                    personId = PersonPrincipal.CurrentPersonId,
                    localeId = PersonPrincipal.CurrentPerson.LocaleId(),
                    translate = DbProperty.AutomaticContentTranslation_Enabled,
                    maxCount
                }, scope.Transaction);

                if (knowledge.Any())
                {
                    foreach (BaseTileModel k in knowledge)
                    {
                        k.Url = UrlHelper.Action("Index", "Knowledge", new { id = k.Id, slug = "" });
                        k.Type = TileType.Knowledge;
                        k.HideIcon = true;
                        knowledgeList.Add(k);
                    }
                }
                return knowledgeList;
            }
        }
        private static int GetMaxKnowledgeCount()
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // If no row is found the result is 0, and a value of 0 or less falls back to a
                // limit of 5.
                int maxcount = scope.Connection.QueryFirstOrDefault<int>(@"select iPropertyValue from tProperty where sProperty = 'ServiceDesk.ServiceCatalogue.KnowledgeCount'");
                return maxcount > 0 ? maxcount : 5;
            }
        }

        private static int GetAllPublishedKnowledgeForSection(int sectionId)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // Counts with the same visibility and published filters as
                // GetAllPublishedKnowledges, but with no limit.
                string query = @"select COUNT(*) from vKnowledgeRead KR
								left join tArticle ta on ta.iArticleId = KR.ArticleId
								where KR.SectionId = @sectionId
                                    and KR.PersonId = @personId
								    and ta.Removed IS NULL
                                    and ta.Published = 1";
                var knowledgeCount = scope.Connection.Query<int>(query, new
                {
                    sectionId,
                    personId = PersonPrincipal.CurrentPersonId
                }, scope.Transaction).FirstOrDefault();
                return knowledgeCount;
            }
        }

        public KnowledgeFAQSet(int? id)
        {
            // A null id becomes section 0.
            SectionId = id ?? 0;
            int maxCount = GetMaxKnowledgeCount();
            var knowledgeList = GetAllPublishedKnowledges(SectionId, maxCount);
            KnowledgesList = knowledgeList;
            var knowledgeBaseService = DIContainerAccessor.Get<IKnowledgeBaseService>();
            ExternalKnowledgeBaseActive = knowledgeBaseService.IsExternalKnowledgeBaseActive();
            if (ExternalKnowledgeBaseActive)
            {
                // Reserves room for external articles: at least 1 slot when the limit is 4 or
                // less, at least 2 when it is higher, and more when the internal articles leave
                // free slots.
                int externalCountNeeded = maxCount - knowledgeList.Count;
                if (maxCount <= 4 && externalCountNeeded < 1)
                {
                    externalCountNeeded = 1;
                }
                else if (maxCount > 4 && externalCountNeeded < 2)
                {
                    externalCountNeeded = 2;
                }
                var externalArticles = knowledgeBaseService.GetExternalKnowledgeArticles(new ArticleSearchSetting
                {
                    SearchText = string.Empty,
                    PersonId = PersonPrincipal.CurrentPersonId,
                    SectionId = SectionId,
                    TopCount = externalCountNeeded
                });
                var externalBaseTiles = externalArticles.Select(article => new BaseTileModel()
                {
                    Name = article.Name,
                    Description = article.Annotation,
                    Url = article.Url,
                    Type = TileType.Knowledge,
                    HideIcon = true,
                    IsExternal = true
                }).ToList();

                // Example with a limit of 5 and 5 internal tiles: 2 externals are requested. If 2
                // come back, the paste index is 3, so internal tiles 3 and 4 are removed and the
                // externals are appended, giving 5 tiles. If none come back, the index is 5 and
                // nothing is removed. With 2 internal tiles, 3 are requested, nothing is removed,
                // and up to 3 externals fill the list.
                int indexToStartPaste = maxCount - System.Math.Min(externalBaseTiles.Count, externalCountNeeded);
                if (indexToStartPaste < knowledgeList.Count)
                {
                    knowledgeList.RemoveRange(indexToStartPaste, knowledgeList.Count - indexToStartPaste);
                }
                foreach (var externalbaseTile in externalBaseTiles)
                {
                    // Stops once the list reaches the limit, even if more external tiles were
                    // returned.
                    if (knowledgeList.Count >= maxCount) 
                        break;
                    knowledgeList.Add(externalbaseTile);
                }
            }
            else
            {
                // AllKnowledgeCount is set only here, so it stays 0 when the external base is
                // active.
                AllKnowledgeCount = GetAllPublishedKnowledgeForSection(SectionId);
            }
        }
    }
}
