/*
 * Reads and updates knowledge base articles with Dapper over the connection and transaction from
 * ConnectionScope.Get. Every public method opens its own scope and disposes it on return. The
 * listing, count and search queries keep only articles the person may read, through
 * vKnowledgeRead, and drop rows whose Removed column is set. Localised names and annotations come
 * from a left join to ArticleLoc for the requested locale, and ISNULL falls back to the article's
 * own text when no row matches. GetArticles builds its SQL from helper pieces: GetSearchCondition,
 * which fills a per-column template from GetColumnSearchCondition, and GetParentSectionSql, which
 * adds the section CTE and joins.
 */
using Mimerex.API.AI.Utils;
using Mimerex.API.Common;
using Mimerex.API.Utils;
using Mimerex.Global;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.RequesterSearch;
using Mimerex.WebApp.Repository.SD.Interfaces;
using Dapper;
using System.Runtime.CompilerServices;
using System.Text;

namespace Mimerex.WebApp.Repository.SD
{
    public class KnowledgeBaseRepository : IKnowledgeBaseRepository
    {
        /// <summary>
        /// Counts articles linked to the section that the person can read and that are not removed.
        /// COUNT(DISTINCT) counts each article once even when the joins give several rows for it.
        /// The section and Removed filters sit in the ON clause of an inner join, so they act like
        /// WHERE filters. COUNT always returns one row, so the result is 0 rather than missing when
        /// nothing matches.
        /// </summary>
        public async Task<int> GetKnowledgeCountForSpecificServiceAsync(int serviceId, int personId, CancellationToken cancellationToken)
        {
            var sql = @"			
                SELECT count(distinct ahs.ArticleId)
                FROM ArticleHdSection ahs
                join tArticle a on a.iArticleId = ahs.ArticleId
                join vKnowledgeRead vkr on vkr.ArticleId = ahs.ArticleId and vkr.PersonId = @personId
                AND ahs.SectionId = @serviceId
                AND a.Removed IS NULL";

            using var scope = ConnectionScope.Get();
            return await scope.Connection.QueryFirstOrDefaultAsync<int>(
                new CommandDefinition(sql, new { serviceId, personId }, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Returns true when the article is written in the locale itself, or when its ArticleLoc
        /// row for that locale fills every field the article has. For example, an article with Name
        /// and Text but no HtmlArticle counts as whole when the localised row has Name and Text,
        /// even if its HtmlText is null. An unknown id yields no row and gives false.
        /// </summary>
        public bool IsWholeArticleTranslated(int id, int localeId)
        {
            using var scope = ConnectionScope.Get();

            var translated = scope.Connection.QueryFirstOrDefault<ArticleLoc>(@"
                SELECT *
                FROM tArticle a
                LEFT JOIN ArticleLoc al ON a.iArticleId = al.ArticleId
                WHERE (a.iArticleId = @id AND a.LocaleId = @localeId)
                    OR (al.ArticleId = @id AND al.LocaleId = @localeId
                        AND (al.[Name] IS NOT NULL OR a.sArticle IS NULL)
                        AND (al.[Annotation] IS NOT NULL OR a.mArticleAnnotation IS NULL)
                        AND (al.[Text] IS NOT NULL OR a.mArticle IS NULL)
                        AND (al.[HtmlText] IS NOT NULL OR a.HtmlArticle IS NULL))
                ", new { id, localeId }, scope.Transaction);

            return translated != null;
        }
        /// <summary>
        /// Returns null when no article has the id.
        /// </summary>
        public tArticle GetById(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.QueryFirstOrDefault<tArticle>("SELECT * FROM tArticle WHERE iArticleId = @id", new { id }, scope.Transaction);
            }
        }

        public IEnumerable<tArticle> GetByIds(IEnumerable<int> ids)
        {
            using var scope = ConnectionScope.Get();
            return scope.Connection.Query<tArticle>("SELECT * FROM tArticle WHERE iArticleId IN @ids", new { ids }, scope.Transaction);
        }

        /// <summary>
        /// Writes inside the scope's transaction. An id that matches no row changes nothing and
        /// raises no error.
        /// </summary>
        public void UpdateLocaleId(int id, int localeId)
        {
            using var scope = ConnectionScope.Get();

            scope.Connection.Execute("UPDATE tArticle SET LocaleId = @localeId WHERE iArticleId = @id", new { id, localeId }, scope.Transaction);
        }

        /// <summary>
        /// Returns at most top readable tiles for one section. The ArticleLoc row joins only when
        /// translate is set and the article's own locale differs, and IsAutomaticallyTranslated is
        /// 1 exactly when it joins. SQL Server sorts NULL Order values first in ascending order.
        /// Newer modified and created dates break ties.
        /// </summary>
        public async Task<IEnumerable<BaseTileModel>> GetBySectionIdAsync(int sectionId, int personId, int localeId, bool translate, int top, CancellationToken cancellationToken = default)
        {
            var sql = @"select top (@top)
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
                            order by ta.[Order] ASC, ta.dArticleModified DESC, ta.dArticleCreated DESC";

            using var scope = ConnectionScope.Get();
            // Buffered is needed because the scope is disposed as soon as the method returns.
            return await scope.Connection.QueryAsync<BaseTileModel>(
                new CommandDefinition(sql, new { sectionId, personId, localeId, translate, top }, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Suggests readable, non-removed articles in one of three ways. On the main page the query
        /// text is ignored and articles are simply listed. Otherwise full-text search or
        /// diacritic-insensitive LIKE filters are used. The translate flag comes from
        /// DbProperty.AutomaticContentTranslation_Enabled, not from a parameter. The tDoc join can
        /// repeat an article once per document, and DISTINCT folds those rows back together because
        /// no tDoc column is selected.
        /// </summary>
        public async Task<IEnumerable<KnowledgeSearchTileModel>> SuggestArticlesAsync(string query, int top, bool mainPage, bool isFTSEnabled, int personId, int localeId, CancellationToken cancellationToken = default)
        {
            var sql = @"SELECT DISTINCT TOP (@top)
                                tArc.iArticleId Id,
                                ISNULL(al.[Name], tArc.sArticle) [Name], 
                                ISNULL(al.Annotation, tArc.mArticleAnnotation) [Description],
                                tArc.[Order],
                                tArc.sArticle,
                                case
                                    when al.ArticleId is not null then 1
                                    else 0
                                end as IsAutomaticallyTranslated,
                                CASE WHEN tArc.[Order] IS NULL THEN 1 ELSE 0 END AS OrderSort
                            FROM tArticle tArc
                            LEFT JOIN ArticleLoc al ON al.ArticleId = tArc.iArticleId AND al.LocaleId = @localeId AND @translate = 1 AND tArc.LocaleId != @localeId
                            LEFT JOIN tDocument tDoc on tDoc.liDocumentArticleId = tArc.iArticleId
                            WHERE tArc.iArticleId IN (SELECT ArticleId FROM dbo.vKnowledgeRead WHERE PersonId = @person)";

            if (mainPage)
            {
                // OrderSort is 1 for a NULL Order, so unordered articles come last. For example,
                // Orders 2, NULL, 1 sort as 1, 2, NULL, and ties fall back to the shown name.
                sql += " AND tArc.Removed IS NULL ORDER BY OrderSort, tArc.[Order], ISNULL(al.[Name], tArc.sArticle)";
            }
            else
            {
                if (isFTSEnabled)
                {
                    // The FTS column list covers the article columns, the ArticleLoc columns Name,
                    // Annotation and Text, and the document name.
                    var ftsColumns = new[] { "sArticle", "[Name]", "mArticleAnnotation", "Annotation", "mArticle", "Text", "HtmlArticleBinary", "sDocument" };
                    var condition = SqlHelpers.FTSBuildCondition(query, ftsColumns);

                    sql += $" AND tArc.Removed IS NULL AND ({condition}) ORDER BY tArc.[Order], ISNULL(al.[Name], tArc.sArticle)";
                }
                else
                {
                    // The search text enters the SQL through StringLib filters, each later one
                    // joined with OR after 1 = 1. The CHARINDEX test checks that the document's
                    // [$cid:id$] marker does not appear in the article HTML.
                    sql += $@" AND tArc.Removed IS NULL AND (1 = 1 {StringLib.LikeFilterWoDiacritics("sArticle", query)} {StringLib.LikeFilterWoDiacritics("Name", query, "OR")} {StringLib.LikeFilterWoDiacritics("mArticleAnnotation", query, "OR")} {StringLib.LikeFilterWoDiacritics("Annotation", query, "OR")} {StringLib.LikeFilterWoDiacritics("mArticle", query, "OR")} {StringLib.LikeFilterWoDiacritics("Text", query, "OR")}
                            {StringLib.LikeFilterWoDiacritics("HtmlArticleBinary", query, "OR")} {StringLib.LikeFilterWoDiacritics("sDocument", query, "OR")}
                            AND CHARINDEX(LOWER('[$cid:' + CONVERT(varchar(max), tDoc.iDocumentId) + '$]'), LOWER(CAST(tArc.HtmlArticle AS NVARCHAR(MAX)))) = 0) 
                        ORDER BY ISNULL(al.[Name], tArc.sArticle)";
                }
            }
            using (var scope = ConnectionScope.Get())
            {
                return await scope.Connection.QueryAsync<KnowledgeSearchTileModel>(
                    new CommandDefinition(sql, new { person = personId, top, localeId, translate = DbProperty.AutomaticContentTranslation_Enabled }, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Loads tiles for the given ids with the same translation fallback as
        /// SuggestArticlesAsync. It applies no person, Removed or ordering filter. DISTINCT folds
        /// the repeated rows that the one-per-document join can produce.
        /// </summary>
        public async Task<IEnumerable<KnowledgeSearchTileModel>> SuggestArticlesByIdsAsync(
            IEnumerable<int> ids,
            int localeId,
            CancellationToken cancellationToken = default)
        {
            var sql = @"SELECT DISTINCT
                                tArc.iArticleId Id,
                                ISNULL(al.[Name], tArc.sArticle) [Name], 
                                ISNULL(al.Annotation, tArc.mArticleAnnotation) [Description],
                                tArc.[Order],
                                tArc.sArticle,
                                case
                                    when al.ArticleId is not null then 1
                                    else 0
                                end as IsAutomaticallyTranslated
                            FROM tArticle tArc
                            LEFT JOIN ArticleLoc al ON al.ArticleId = tArc.iArticleId AND al.LocaleId = @localeId AND @translate = 1 AND tArc.LocaleId != @localeId
                            LEFT JOIN tDocument tDoc on tDoc.liDocumentArticleId = tArc.iArticleId
                            WHERE tArc.iArticleId IN @ids";

            using var scope = ConnectionScope.Get();
            return await scope.Connection.QueryAsync<KnowledgeSearchTileModel>(
                new CommandDefinition(sql, new { ids, localeId, translate = DbProperty.AutomaticContentTranslation_Enabled }, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Lists readable, non-removed articles, optionally filtered by search text and by section,
        /// and returns tiles with ordered articles first. Search conditions apply only when the
        /// expression is not blank, and the document join is added only then, because the document
        /// name test refers to the tDoc alias.
        /// </summary>
        public List<BaseTileModel> GetArticles(string expression, int personId, bool subordinateServices, int? sectionId, bool ftsEnabled, int localeId, bool translate, float[]? vector, string? similarArticleIds, double similarityPercent)
        {
            var searchConditionDocumentJoin = string.Empty;
            var searchCondition = string.Empty;
            var vectorJoin = string.Empty;
            double maxDistance = 0;
            var similarIds = new List<int>();
            if (!string.IsNullOrWhiteSpace(expression))
            {
                searchConditionDocumentJoin = $@"LEFT JOIN tDocument tDoc on tDoc.liDocumentArticleId = a.iArticleId";

                var or = string.Empty;
                // A vector takes precedence over similarArticleIds, so both are never used
                // together. Text matches are widened by chunk vectors whose cosine distance is
                // below the distance that Similarity.GetDistance derives from similarityPercent.
                if (vector != null)
                {
                    vectorJoin = $"LEFT JOIN ArticleChunk ac ON ac.ArticleId = a.iArticleId";
                    or = " OR VECTOR_DISTANCE('cosine', ac.ContentVector, @vector) < @maxDistance";
                    maxDistance = Similarity.GetDistance(similarityPercent);
                }
                else if (similarArticleIds != null)
                {
                    // Parses a comma list and skips entries that are not integers. For example,
                    // "3, x,7,," gives [3, 7].
                    foreach (var idText in similarArticleIds.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                    {
                        if (int.TryParse(idText, out var similarId))
                        {
                            similarIds.Add(similarId);
                        }
                    }
                    or = "OR a.iArticleId IN @similarIds";
                }
                // The text condition and the optional OR clause are wrapped in one set of
                // parentheses, so the OR cannot escape the AND.
                searchCondition = $@"AND ({GetSearchCondition(expression, ftsEnabled)}{or})";
            }

            // A null or zero sectionId means no section filter, so GetParentSectionSql returns an
            // empty CTE and join.
            var useSectionJoin = sectionId != null && sectionId != 0;

            var parentSectionSql = GetParentSectionSql(subordinateServices, useSectionJoin);

            var sql = $@"
{parentSectionSql.Cte}
SELECT DISTINCT 
    {Knowledge.GetArticleColumns(true)}
FROM tArticle a
INNER JOIN vKnowledgeRead r ON r.ArticleId = a.iArticleId AND r.PersonId = @personId
{parentSectionSql.Join}
LEFT JOIN ArticleLoc al ON al.ArticleId = a.iArticleId AND al.LocaleId = @localeId AND a.LocaleId != @localeId
{searchConditionDocumentJoin}
{vectorJoin}
{Knowledge.GetFeedbackJoin()}
WHERE 
    a.Removed IS NULL
    {searchCondition}
";

            using (var scope = ConnectionScope.Get())
            {
                // Every possible parameter is passed even when the SQL does not reference it, such
                // as vector when no vector join was added.
                var knowledges = scope.Connection.Query<Knowledge>(sql, new { personId, sectionId, vector, localeId, translate, maxDistance, similarIds }, scope.Transaction).Distinct();

                // OrderBy on Order == null puts false before true, so ordered articles come first
                // and then ascend by Order. For example, Orders 5, NULL, 1 sort as 1, 5, NULL.
                return knowledges.ToList().OrderBy(x => x.Order == null).ThenBy(x => x.Order).Select(a => new BaseTileModel
                {
                    Id = a.iArticleId,
                    Name = a.sArticle,
                    Description = a.mArticleAnnotation,
                    Url = UrlHelper.DefaultAction("Index", "Knowledge", new { id = a.iArticleId }),
                    HideIcon = true,
                    // Translation
                    IsAutomaticallyTranslated = a.IsAutomaticallyTranslated,
                    // feedback
                    FeedbackNegativeCount = a.FeedbackNegativeCount,
                    FeedbackPositiveCount = a.FeedbackPositiveCount,
                    FeedbackScore = a.FeedbackScore,
                }).ToList();
            }
        }

        /// <summary>
        /// Turns the expression into a template with one LIKE test per word, all joined with AND,
        /// and {0} standing for the column. The words are split on spaces and commas, and empty
        /// pieces are skipped. For example, "Printer, o'brien" gives LIKE(N'%printer%') AND
        /// LIKE(N'%o''brien%'), each applied to LOWER(CAST({0} AS NVARCHAR(MAX))).
        /// </summary>
        private static string GetColumnSearchCondition(string expression)
        {
            string[] searchWords = expression.Split([' ', ',']);
            StringBuilder condition = new StringBuilder();
            foreach (var searchWord in searchWords)
            {
                if (searchWord.Length == 0)
                {
                    continue;
                }

                if (condition.Length > 0)
                {
                    // Append the second condition
                    condition.Append(" AND ");
                }
                condition.Append(" LOWER(CAST({0} AS NVARCHAR(MAX))) LIKE(N'%");
                // Single quotes are doubled for the SQL literal. Braces are doubled so that
                // string.Format in GetSearchCondition leaves them as literal text.
                condition.Append(searchWord.Replace("'", "''").ToLower().Replace("{", "{{").Replace("}", "}}"));
                condition.Append(@"%') ");
            }
            return condition.ToString();
        }

        /// <summary>
        /// Returns a condition fragment without a leading AND, and GetArticles wraps it in AND
        /// (...). The LIKE path ORs the template over four article columns. A document name match
        /// counts only when that document's [$cid:id$] marker does not occur in the article HTML.
        /// </summary>
        private static string GetSearchCondition(string expression, bool ftsEnabled)
        {
            if (ftsEnabled)
            {
                var ftsColumns = new[] { "sArticle", "mArticleAnnotation", "mArticle", "HtmlArticleBinary", "tDoc.sDocument" };
                return SqlHelpers.FTSBuildCondition(expression, ftsColumns);
            }
            else
            {
                var columnTemplate = GetColumnSearchCondition(expression);
                var sDocumentLike = string.Format(columnTemplate, "tDoc.sDocument");
                return $@"
            {string.Format(columnTemplate, "sArticle")}
            OR {string.Format(columnTemplate, "mArticleAnnotation")}
            OR {string.Format(columnTemplate, "mArticle")}
            OR {string.Format(columnTemplate, "HtmlArticle")}
            OR ({sDocumentLike} AND CHARINDEX(LOWER('[$cid:' + CONVERT(varchar(max), tDoc.iDocumentId) + '$]'), LOWER(CAST(a.HtmlArticle AS NVARCHAR(MAX)))) = 0)";
            }
        }

        /// <summary>
        /// Both parts are empty strings when no section filter applies.
        /// </summary>
        private record ParentSectionSql(string Cte, string Join);

        /// <summary>
        /// Builds the ParentSection CTE, which maps the chosen section to itself and, with
        /// subordinateServices, recursively to every descendant through
        /// liHdSectionParentHdSectionId. For example, section 10 with child 11 and grandchild 12
        /// yields (10,10), (10,11) and (10,12), while without subordinateServices it yields only
        /// (10,10). The join keeps articles linked to any of those sections. An article linked to
        /// several of them repeats, and SELECT DISTINCT folds those rows.
        /// </summary>
        private static ParentSectionSql GetParentSectionSql(bool subordinateServices, bool addSectionFilter)
        {
            var cte = string.Empty;
            var join = string.Empty;

            if (addSectionFilter)
            {
                join = @"INNER JOIN ArticleHdSection tSec on tSec.ArticleId = a.iArticleId
INNER JOIN ParentSection ps ON ps.ChildSectionId = tSec.SectionId";

                if (subordinateServices)
                {
                    // The leading semicolon ends any earlier statement, because WITH must begin
                    // its own statement. GetArticles places the CTE first in the SQL.
                    cte = @";WITH ParentSection (RootSectionId, ChildSectionId)
AS
(
    SELECT S.iHdSectionId, S.iHdSectionId
    FROM tHdSection AS S
    WHERE S.iHdSectionId = @sectionId

    UNION ALL

    SELECT PS.RootSectionId, S.iHdSectionId
    FROM ParentSection AS PS
    INNER JOIN tHdSection AS S ON S.liHdSectionParentHdSectionId = PS.ChildSectionId
)";
                }
                else
                {
                    cte = @";WITH ParentSection (RootSectionId, ChildSectionId)
AS
(
    SELECT S.iHdSectionId, S.iHdSectionId
    FROM tHdSection S
    WHERE S.iHdSectionId = @sectionId
)";
                }
            }

            return new ParentSectionSql(
                Cte: cte,
                Join: join
            );
        }
    }
}
