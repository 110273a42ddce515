/*
 * Defines the knowledge-base management grid: its columns, cell rendering, row styling, default
 * sort and the SQL that fills it. The constructor declares the columns and then loads saved state
 * under the profile name, with a flag from request data to include removed articles. For each row,
 * CustomViewParameters first rewrites the raw tile color and icon id in place and then builds the
 * section tile or the article link from them. The nested KnowledgeSelectResponse supplies the
 * query, limited to articles the current person may manage in sections they serve, plus
 * unsectioned articles for knowledge-base root administrators.
 */
using Mimerex.WebApp.Controllers;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Models.Sections;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common;
using Mimerex.API.Utils;
using System.Collections.Generic;
using System.Data;

namespace Mimerex.WebApp.Models.KnowledgeBase
{
    public class KnowledgeGrid : WebGrid
    {
        /// <summary>
        /// Name under which the grid's state is stored and loaded.
        /// </summary>
        public const string PROFILE_NAME = "WebApp\\KnowledgeGrid";
        /// <summary>
        /// Member names serve as the result column names of the query, so renaming one breaks the
        /// match with the SQL aliases.
        /// </summary>
        public enum ColumnIds
        {
            sArticle,
            articleAnnotation,
            section,
            published,
            order,
            author,
            creationDate,
            lastModifier,
            lastModificationDate,
            Empty1,
            FeedbackScore,
            FeedbackPositiveCount,
            FeedbackNegativeCount,
            FeedbackCount,
            ViewCount,
            cCheckBoxSelect,
            Removed
        }

        public enum ViewMode
        {
            mKnowledge,
            mSearch
        }

        /// <summary>
        /// Makes the grid count all matching rows, not only the current page.
        /// </summary>
        public override bool CountTotalItems { get { return true; } }

        public ViewMode Mode { get; protected set; }

        public override bool EmptyInitialSelect()
        {
            return true;
        }

        public KnowledgeGrid()
            : this(ViewMode.mKnowledge, PROFILE_NAME)
        {
        }

        public KnowledgeGrid(Dictionary<string, string> additionalData)
            : this(additionalData, ViewMode.mKnowledge, PROFILE_NAME)
        {
        }

        /// <summary>
        /// Columns must be declared before LoadState, which restores saved state for them.
        /// </summary>
        protected KnowledgeGrid(ViewMode mode, string name)
            : base(name)
        {
            Mode = mode;
            ShowViews = true;
            AllowHighlight = true;
            AllowClickToUrl = true;
            ShowRemoved = false;
            DeclareColumns();
            LoadState();
        }

        /// <summary>
        /// bool.Parse accepts only "true" or "false" (case-insensitive) and throws FormatException
        /// on other values; the flag is left false when the key is absent.
        /// </summary>
        protected KnowledgeGrid(Dictionary<string, string> additionalData, ViewMode mode, string name)
            : this(mode, name)
        {
            if (additionalData.ContainsKey("showRemoved"))
            {
                ShowRemoved = bool.Parse(additionalData["showRemoved"]);
            }

        }

        public override string GetInitialProfileValue()
        {
            // A default stored in the default profile wins; otherwise the localized grid name is
            // used.
            return LoadDefaultStateFromDefaultProfile() ?? Localization.KnowledgeBase_Manage_Grid;
        }


        public override string RowClass(IDictionary<string, object> rowData)
        {
            string rowClass = "";

            // Removed holds the removal date, so any non-null value marks the row; the trailing
            // space lets further classes be appended.
            if (rowData["Removed"] != null)
            {
                rowClass += "grid-ticket-closed ";
            }

            return rowClass;
        }






        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {

            // rowData is rewritten in place: an integer color becomes "#" plus its hex string. A
            // value that is not an integer, such as one already rewritten on an earlier call, is
            // left as is.
            if (rowData["TileColor"] != null)
            {
                int color;
                if (int.TryParse(rowData["TileColor"]?.ToString(), out color))
                {
                    rowData["TileColor"] = "#" + ((int?)color).GetTileColorHexaString();
                }
            }
            // The icon id becomes the URL of the Section controller's Icon action, with a cache
            // token so that changed icons get a new URL.
            if (rowData["LibraryIconId"] != null)
            {
                int iconId;
                if (int.TryParse(rowData["LibraryIconId"]?.ToString(), out iconId))
                {
                    rowData["LibraryIconId"] = UrlHelper.DefaultAction(nameof(Controllers.Admin.SectionController.Icon), "Section", new { id = iconId, token = CacheParams.SectionIcons.Value });
                }
            }


            if (dbColumn == "section")
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                // Reads the tile color and icon as strings because the steps above have replaced
                // the numbers; a missing TileType gives tile type 1.
                parameters.Add("section", new SectionTile
                {
                    tile = (string)rowData["LibraryIconId"],
                    color = (string)rowData["TileColor"],
                    isShortcut = false,
                    isRemoved = rowData[nameof(Templates.Knowledge.Removed)] != null,
                    tileType = (rowData["TileType"] != null) ? (int)rowData["TileType"] : 1,
                    name = (string)rowData["section"]
                });
                return parameters;
            }
            else if (dbColumn == nameof(Templates.Knowledge.articleName))
            {
                // The article name is shown as a link to the Knowledge Index page for the article
                // id, opened in a new tab; the cast requires iArticleId to be a boxed int.
                string articleName = (string)rowData["articleName"];
                int articleId = (int)rowData["iArticleId"];
                return new Dictionary<string, object>
                {
                    { "text", articleName },
                    { "url", UrlHelper.DefaultAction(nameof(WebApp.Controllers.SD.KnowledgeController.Index), "Knowledge", new { Id = articleId}) },
                    { "openNewTab", true}
                };
            }

            return base.CustomViewParameters(dbColumn, rowData);
        }

        public override void DeclareColumns()
        {

            // Selection checkbox column that cannot be filtered and is kept permanently.
            AddCheckboxColumn<ColumnIds>(ColumnIds.cCheckBoxSelect, ColumnDefinition.EGridListHeaderDataFlag.gccfNoFilter | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignCenter | ColumnDefinition.EGridListHeaderDataFlag.gccfPermanentCheckbox);

            // The article name uses a link cell fed by CustomViewParameters; Index = 0 puts it
            // first.
            AddColumn(Localization.Name, nameof(Templates.Knowledge.articleName), SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/LinkCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable, false, false).Index = 0;
            AddDbColumn(Localization.Anotation, ColumnIds.articleAnnotation, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Service, ColumnIds.section, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/SectionCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.PublishToRequesters, ColumnIds.published, SqlDbType.Bit, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.OrderNews, ColumnIds.order, SqlDbType.Int, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Author, ColumnIds.author, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Created, ColumnIds.creationDate, SqlDbType.DateTime, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight);
            AddDbColumn(Localization.LastEditByPerson, ColumnIds.lastModifier, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.LastEdit, ColumnIds.lastModificationDate, SqlDbType.DateTime, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight);
            AddDbColumn(Localization.FeedbackScorePercent, ColumnIds.FeedbackScore, SqlDbType.Int, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight);
            AddDbColumn(Localization.Deleted, ColumnIds.Removed, SqlDbType.DateTime, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight);
            // The feedback counts come from a LEFT JOIN and are null for articles without
            // feedback, so they are shown as 0.
            AddDbColumn(Localization.PositiveFeedbackCount, ColumnIds.FeedbackPositiveCount, SqlDbType.Float, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight, visualDefaultValue: 0);
            AddDbColumn(Localization.NegativeFeedbackCount, ColumnIds.FeedbackNegativeCount, SqlDbType.Float, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight, visualDefaultValue: 0);
            AddDbColumn(Localization.FeedbackCount, ColumnIds.FeedbackCount, SqlDbType.Float, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight, visualDefaultValue: 0);
            AddDbColumn(Localization.ViewCount, ColumnIds.ViewCount, SqlDbType.Float, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight, visualDefaultValue: 0);


            // These columns are fetched for every row but not shown; RowClass and
            // CustomViewParameters read them from rowData.
            AddDataColumn(nameof(Templates.Knowledge.iArticleId), true);
            AddDataColumn(nameof(Templates.Knowledge.Removed));
            AddDataColumn(nameof(Templates.Knowledge.LibraryIconId));
            AddDataColumn(nameof(Templates.Knowledge.TileColor));
            AddDataColumn(nameof(Templates.Knowledge.TileType));
        }

        public override string DefaultSortExpression()
        {
            // order is bracketed because it is a reserved word in SQL; rows are sorted by their
            // order value, then by newest edit.
            return "[order] ASC, lastModificationDate DESC";
        }

        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            // Without a callback model the response is built from the grid alone.
            return model == null ? new KnowledgeSelectResponse(this) : new KnowledgeSelectResponse(model, this);
        }

        public class KnowledgeSelectResponse : SelectCallbackResponse
        {
            public KnowledgeSelectResponse(KnowledgeGrid grid) : base(grid) { }
            public KnowledgeSelectResponse(CallbackModel model, KnowledgeGrid grid) : base(model, grid) { }


            /// <summary>
            /// Builds the grid's SQL and binds the current person, locale, root-administrator flag
            /// and removed flag as parameters.
            /// </summary>
            protected override void FormatQuery()
            {
                // FeedbackScore is the integer percentage of ratings equal to 1, e.g. 7 of 9 gives
                // 700/9 = 77; NULLIF turns zero ratings into null instead of a division error.
                // ViewCount counts every feedback row, including rows whose Rating is null, which
                // COUNT(Rating) skips. Since AND binds tighter than OR, an article passes if it is
                // manageable by the person and its section is one they manage, operate or solve,
                // or if it has no section and the person is a root administrator. Removed articles
                // are then dropped unless showRemoved is 1.
                _query = @"SELECT
    ta.iArticleId,
    ta.sArticle AS articleName,
    ta.mArticleAnnotation AS articleAnnotation,
    ths.LocalizedSection AS section,
    ths.LibraryIconId,
    ths.TileColor,
    ths.TileType,
    (
    SELECT (CASE WHEN ta.Published IS NULL THEN 'False'
                 WHEN ta.Published IS NOT NULL THEN ta.Published
            END)
    ) AS published,
    ta.[Order] AS [order],
    author.sPerson AS author,
    ta.dArticleCreated AS creationDate,
    modifier.sPerson AS lastModifier,
    ta.dArticleModified AS lastModificationDate,
    ta.Removed,
    kf.FeedbackScore,
    kf.FeedbackPositiveCount,
	kf.FeedbackNegativeCount,
    kf.FeedbackPositiveCount + kf.FeedbackNegativeCount FeedbackCount,
    kf.ViewCount
FROM tArticle ta
LEFT JOIN ArticleHdSection ahs ON ahs.ArticleId = ta.iArticleId
LEFT JOIN vHdSectionLoc ths ON ths.iHdSectionId = ahs.SectionId and ths.iHdSectionLocaleId=@localeId
LEFT JOIN tPerson author ON author.iPersonId = ta.liArticleAuthorPersonId
LEFT JOIN tPerson modifier ON modifier.iPersonId = ta.ModifierPersonId
LEFT JOIN (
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
) kf ON kf.KnowledgeId = ta.iArticleId
WHERE (ta.iArticleId IN (SELECT ArticleId FROM dbo.ftCanManageKnowledge(@CurrentUserId))
AND ths.iHdSectionId IN (
SELECT HdSectionId AS SectionId FROM HdSectionManager vsa
                        WHERE PersonId = @CurrentUserId
                        UNION
                        SELECT HdSectionId AS SectionId FROM vHdSectionOperator vsa
                        WHERE PersonId = @CurrentUserId
                        UNION
                        SELECT HdSectionId AS SectionId FROM HdSectionSolver vsa
                        WHERE PersonId = @CurrentUserId
                        UNION
                        SELECT SectionId AS SectionId FROM vHdSectionExceptionalSolver vses
                        WHERE vses.PersonId = @CurrentUserId
)
OR (ahs.SectionId IS NULL and @knowledgeBaseRootAdministrator = 1))
and (ta.Removed is null or @showRemoved=1)
";

                _whereParameters.Add("CurrentUserId", PersonPrincipal.CurrentPersonId, DbType.Int32);
                _whereParameters.Add("localeId", PersonPrincipal.CurrentPerson.LocaleId(), DbType.Int32);
                // Bound as Int32 because the query compares it with 1.
                _whereParameters.Add("knowledgeBaseRootAdministrator", PersonPrincipal.CurrentPerson.IsKnowledgeBaseRootAdministrator(), DbType.Int32);
                // Taken from the grid, so it reflects the showRemoved value passed to the
                // constructor.
                _whereParameters.Add("showRemoved", _grid.ShowRemoved, DbType.Boolean);
            }
        }
    }
}
