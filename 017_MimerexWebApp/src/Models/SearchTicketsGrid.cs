/*
 * Builds the ticket search grid and its select response. With full-text search enabled, the
 * expression is matched through the condition built by SqlHelpers.FTSBuildCondition. Without it,
 * the expression becomes a LIKE pattern over HDT.FullTextSearch. A numeric expression also matches
 * a ticket id and alternative message tags. Semantic search can add tickets as an extra OR branch:
 * the nearest ten from the database vectors, or those returned by the assistant service.
 * FormatQuery sets ticketId and the parameters, and GetAdditionalFilters reads ticketId to choose
 * its filter. WrapQuery prepends any vector-search SQL that GetSimilarTicketsCondition stored.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

using Newtonsoft.Json.Linq;
using Dapper;

using Mimerex.API;
using Mimerex.API.AI;
using Mimerex.API.AI.Model;
using Mimerex.API.AI.Utils;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Models.Tickets;
using Mimerex.WebApp.Resources;
using Mimerex.Global;
using Newtonsoft.Json;
using Microsoft.SemanticKernel;
using OpenAI.Embeddings;

namespace Mimerex.WebApp.Models
{
    public class SearchTicketsGrid : TicketsGrid
    {
        public const string PROFILE_NAME = "Console\\HdTicketListCtrl_Search";
        public string Expression { get; set; }
        public override bool RefreshRowSupported => true;
        public override bool CountTotalItems => true;
        public SearchTicketsGrid(string expression) : base(PROFILE_NAME) {
            this.Expression = expression;
            Mode = ViewMode.mSearch;
            ViewOptions.AllowedUnreadTicketsCount = 0;
            DeclareColumns();
        }

        public SearchTicketsGrid(Dictionary<string, string> additionalData) : base(additionalData, PROFILE_NAME) {
            // Requires an "expression" key in additionalData; the dictionary indexer throws
            // KeyNotFoundException when it is absent.
            Expression = additionalData["expression"];
            Mode = ViewMode.mSearch;
            ViewOptions.AllowedUnreadTicketsCount = 0;
            DeclareColumns();
        }

        public override string GetInitialProfileValue() {
            // Falls back to the localized grid name when the default profile supplies no state.
            return LoadDefaultStateFromDefaultProfile() ?? Localization.SearchTicketsGrid;
        }
        /// <summary>
        /// Handles only the "select" and "refreshRowOnly" callbacks. Any other callback name, like
        /// a null model, returns null. Each response is executed before it is returned.
        /// </summary>
        public override async Task<CallbackResponse> HandleCallbackAsync(CallbackModel model) {
            CallbackResponse resp = null;
            if (model == null) {
                return null;
            }

            switch (model.callback) {
                case "select":
                    resp = new SearchTicketsSelectResponse(model, this);
                    await resp.ExecuteAsync();
                    break;
                case "refreshRowOnly":
                    resp = new RefreshRowOnlyCallbackResponse(model, this);
                    await resp.ExecuteAsync();
                    break;
            }
            return resp;
        }
        public override void OnInitialSelect(SelectCallbackResponse response) {
            response.AdditionalParameters["expression"] = Expression;
        }
        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model) {
            if (model == null) {
                return new SearchTicketsSelectResponse(this);
            }
            return new SearchTicketsSelectResponse(model, this);
        }
    }
    public class SearchTicketsSelectResponse : TicketsGrid.TicketsSelectResponse
    {
        /// <summary>
        /// Set only when the database vector search produces an embedding. While it is null, string
        /// concatenation treats it as empty, so the wrap steps leave the query unchanged.
        /// </summary>
        private string foundTicketsSql = null;
        /// <summary>
        /// Parsed from the expression in FormatQuery. A value means the text is an integer, which
        /// switches GetAdditionalFilters to the branches that also match ticket ids and message
        /// tags.
        /// </summary>
        private int? ticketId;
        protected override void WrapQuery() {
            base.WrapQuery();
            // The vector-search script is prepended after base wrapping, so #foundTickets is
            // filled before the wrapped SELECT reads it.
            _query = foundTicketsSql + _query;
        }
        protected override void WrapQueryForPossibleValues() {
            base.WrapQueryForPossibleValues();
            _query = foundTicketsSql + _query;
        }
        /// <summary>
        /// Returns an extra OR clause for semantic matches. It returns an empty string when the
        /// trimmed expression is unsuitable, vector computation is off, the embedding fails, or the
        /// assistant finds nothing. With database vector search, it stores SQL that puts up to ten
        /// tickets closer than the distance derived from the similarity setting into #foundTickets.
        /// Otherwise it inlines the returned ids, so ids 5 and 9 give "OR HDT.iHdTicketId IN
        /// (5,9)".
        /// </summary>
        private string GetSimilarTicketsCondition()
        {
            string condition = string.Empty;
            string expression = ((SearchTicketsGrid)_grid).Expression?.Trim() ?? "";
            if (!StringLib.IsBadForSemanticSearch(expression) && Assistant.IsComputionOfSearchingVectorEnabled()) {
                double searchSimilarity = Assistant.GetSettings().SimilarTickets.SearchSimilarity;
                if (Assistant.IsDbSemanticSearchAvailable()) {
                    (float[] vector, bool success) = Assistant.GetEmbedding(expression, "Ticket.Search");
                    if (success) {
                        double maxDistance = Similarity.GetDistance(searchSimilarity);
                        // The removed-ticket filter follows the grid's ShowRemoved. Equal
                        // distances are ordered by EntityId so that TOP(10) picks a stable set.
                        foundTicketsSql = $@"
;WITH cte AS
(
    SELECT
        e.Id AS EntityId,
        VECTOR_DISTANCE('cosine', e.DescriptionVector, @vector) AS Distance
    FROM TicketEmbedding AS e
    INNER JOIN tHdTicket AS t ON t.iHdTicketId = e.Id
    WHERE
        (e.PresentFlag & 8) > 0
        {(_grid.ShowRemoved ? "" : "AND t.dHdTicketRemoved IS NULL")}
)
SELECT TOP(10)
    EntityId
INTO #foundTickets
FROM cte
WHERE Distance < @maxDistance
ORDER BY Distance, EntityId
";
                        condition = "OR HDT.iHdTicketId IN (SELECT EntityId FROM #foundTickets)";

                        // These bind the @vector and @maxDistance used in foundTicketsSql.
                        _whereParameters.Add("vector", vector);
                        _whereParameters.Add("maxDistance", maxDistance);
                    }
                }
                else {
                    // Blocks synchronously on the async similarity search, because this method is
                    // not async.
                    IEnumerable<SimilarEntityResult> result = Assistant.GetSimilarTicketsAsync(expression, PersonPrincipal.CurrentPersonId, 1000, searchSimilarity).GetAwaiter().GetResult();
                    if (result.Any()) {
                        string similarTicketsCsv = string.Join(",", result.Select(r => r.EntityId));
                        condition = $"OR HDT.iHdTicketId IN ({similarTicketsCsv})";
                    }
                }
            }

            return condition;
        }
        protected override string GetAdditionalFilters()
        {
            string condition = GetSimilarTicketsCondition();

            if (PersonPrincipal.CurrentPerson.GetCachedFTSEnabled()) {
                if (!ticketId.HasValue) {
                    return $"AND (\r\n" +
                        $"                    HDT.iHdTicketId IN (\r\n" +
                        $"                        SELECT iHdTicketId FROM tHdTicket WHERE (@condition)\r\n" +
                        $"                    )\r\n" +
                        $"                    {condition}\r\n" +
                        $"                )";
                }
                else {
                    return $"AND (\r\n" +
                        $"                    HDT.iHdTicketId IN (\r\n" +
                        $"                        SELECT iHdTicketId FROM tHdTicket WHERE (@condition)\r\n" +
                        $"                        UNION \r\n" +
                        $"                        SELECT iHdTicketId FROM tHdTicket WHERE (iHdTicketId = @expressionInt)\r\n" +
                        $"                        UNION\r\n" +
                        $"                        SELECT AltTag.liHdTicketAltMessageTagHdTicketId\r\n" +
                        $"                        FROM tHdTicketAltMessageTag AS AltTag\r\n" +
                        $"                        WHERE AltTag.sHdTicketAltMessageTag IN (\r\n" +
                        $"                            SELECT S.sHdSectionMessageTagPrefix + @expression + S.sHdSectionMessageTagSuffix\r\n" +
                        $"                            FROM tHdSection AS S)\r\n" +
                        $"                    )\r\n" +
                        $"                    {condition}\r\n" +
                        $"                )";
                }
            }
            else {
                if (!ticketId.HasValue) {
                    return $"AND (\r\n" +
                        $"                (HDT.FullTextSearch LIKE @condition collate Latin1_General_CI_AI) \r\n" +
                        $"                {condition}\r\n" +
                        $"            )";
                }
                else {
                    return $"AND (\r\n" +
                        $"                (HDT.iHdTicketId = @expressionInt) \r\n" +
                        $"                OR (HDT.FullTextSearch LIKE @condition collate Latin1_General_CI_AI) \r\n" +
                        $"                OR HDT.iHdTicketId IN \r\n" +
                        $"                (\r\n" +
                        $"                    SELECT AltTag.liHdTicketAltMessageTagHdTicketId\r\n" +
                        $"                    FROM tHdTicketAltMessageTag AS AltTag\r\n" +
                        $"                    WHERE AltTag.sHdTicketAltMessageTag IN (\r\n" +
                        $"                        SELECT S.sHdSectionMessageTagPrefix + @expression + S.sHdSectionMessageTagSuffix\r\n" +
                        $"                        FROM tHdSection AS S)\r\n" +
                        $"                )\r\n" +
                        $"                {condition}\r\n" +
                        $"            )";
                }
            }
        }
        public SearchTicketsSelectResponse(SearchTicketsGrid grid) : base(grid) {
        }
        public SearchTicketsSelectResponse(CallbackModel model, SearchTicketsGrid grid) : base(model, grid) {
        }
        protected void FormatQueryFTS()
        {
            base.FormatQuery();
            string expression = ((SearchTicketsGrid)_grid).Expression ?? "";
            var conditions = $"FullTextSearch";
            string condition = SqlHelpers.FTSBuildCondition(expression, new string[] { conditions });
            _query = _query.Replace("@condition", condition);
            _whereParameters.Add("expression", expression, DbType.String);
            _whereParameters.Add("expressionInt", ticketId, DbType.Int32);
        }
        protected override void FormatQuery() {
            string expression = ((SearchTicketsGrid)_grid).Expression ?? "";
            // For example, "123" sets ticketId to 123, while "12a" or an empty string sets it to
            // null. This choice must be made before GetAdditionalFilters runs.
            if (int.TryParse(expression, out int intTicketId)) {
                ticketId = intTicketId;
            }
            else {
                ticketId = null;
            }
            if (PersonPrincipal.CurrentPerson.GetCachedFTSEnabled()) {
                FormatQueryFTS();
                return;
            }
            base.FormatQuery();
            // Quotes and asterisks become spaces, then spaces become % wildcards. "printer
            // 'error'" becomes "printer  error ", and then the pattern "%printer%%error%%"
            // (lowercased).
            List<string> badSearchChars = new List<string>();
            badSearchChars.Add(@"""");
            badSearchChars.Add("'");
            badSearchChars.Add("*");
            foreach (string badChar in badSearchChars) {
                expression = expression.Replace(badChar, " ");
            }
            string condition = "%";
            string temp = expression.Replace(" ", "%");
            if (expression != null) {
                condition = "%" + temp.ToLower() + "%";
            }
            // The expression is bound after cleanup, so the message-tag match uses the cleaned
            // text. expressionInt is null for non-numeric input, whose filter does not reference
            // it.
            _whereParameters.Add("expression", expression, DbType.String);
            _whereParameters.Add("expressionInt", ticketId, DbType.Int32);
            _whereParameters.Add("condition", condition, DbType.String);
        }
    }

    public class ArticlesSearchModel
    {
        public bool ChooseArticle { get; set; }
        public string SearchExpression;
        public ArticlesSearchModel(bool chooseArticle)
        {
            ChooseArticle = chooseArticle;
        }
    }
}
