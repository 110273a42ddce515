/*
 * Reads the links between objects from the database. GetById runs a stored procedure that fills a
 * temp table with the node relations of one object. It then selects each relation joined to its
 * custom-column row, and Dapper splits every row into three parts that MapResults combines into
 * one result. GetByName looks up a relation type by name. Both methods open a scope from the
 * shared context and run inside its transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;
using Mimerex.RestApi.Repositories.AM.Interfaces;
using Mimerex.Context.DB;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Infrastructure.Helpers;
using Mimerex.RestApi.Repositories.Common;
using Mimerex.RestApi.Repositories.Common.Interfaces;
using Dapper;

namespace Mimerex.RestApi.Repositories.AM
{
    public class ObjectLinkRepository : BaseRepository, IObjectLinkRepository
    {
        /// <summary>
        /// Supplies the custom-column metadata for NodeRelationCust, both when the column list is
        /// built and when the SQL text is built.
        /// </summary>
        private IColumnRepository columnRepository;

        public ObjectLinkRepository(IDbContext dbContext, IColumnRepository columnRepository) : base(dbContext) 
        {
            this.columnRepository = columnRepository;
        }

        public async Task<IEnumerable<QueryResult<ObjectLink>>> GetById(int objectId)
        {
            using (var scope = dbContext.GetScope())
            {
                var tz = PersonPrincipal.CurrentPersonTimezone;
                int locale = PersonPrincipal.CurrentPersonLocaleOrDefault;
                bool onlyDirect = true;
                bool showHidden = false;
                var allColumns = columnRepository.GetAll(locale, "NodeRelationCust", true);

                // The temp table definition must come before the exec so the procedure can fill
                // #NodeRelation in the same batch. The first Separator column divides the link
                // from the totals part and the second divides the totals from the custom items.
                // COUNT(*) OVER() repeats the full row count on every row. The inner join drops
                // relations that have no NodeRelationCust row.
                var queryString = $@"{SqlHelpers.CreateNodeRelationTempTableDef()}

exec Internal.spNodeRelations @objectId,@showHidden,@onlyDirect

SELECT 
    n.id AS Id,
    n.EndNodeRelation AS [Type],
    n.EndNodeId AS ObjectId,
    n.Straight AS IsDirect,
    0 AS Separator,
    COUNT(*) OVER() as Total,
    0 AS Separator
    {SqlQueryHelper.GetCachedCustomItemsString<ObjectLink>(custTableName: "NodeRelationCust", prefix: "customItems", columnRepository: columnRepository)}
from #NodeRelation n
    join NodeRelationCust customItems
        on customItems.NodeRelationId = n.id";

                var query = new CommandDefinition(queryString, new { objectId, locale, onlyDirect, showHidden }, transaction: scope.Transaction);
                // Dapper splits each row at every column named Separator, giving the three parts
                // the mapping lambda takes in order.
                var result = await scope.Connection.QueryAsync<ObjectLink, dynamic, dynamic, QueryResult<ObjectLink>>(query,
                                                      (objectLink, totalsDynamic, customItemsDynamic) =>
                                                         MapResults(objectLink, totalsDynamic, customItemsDynamic, tz, CustomItemHelper.GetColumnTypeMap(allColumns)),
                                                     "Separator");
                result = CustomItemHelper.PrepareCustomColumns(result, allColumns);
                return result;
            }
        }

        private QueryResult<ObjectLink> MapResults(ObjectLink objectLink, dynamic totalsDynamic, dynamic customItemsDynamic, TimeZoneInfo currentPersonTimezone, IReadOnlyDictionary<string, string> customSchema)
        {
            var totalsKvp = ((IEnumerable<KeyValuePair<string, object>>)totalsDynamic);
            var customItemsKvp = ((IEnumerable<KeyValuePair<string, object>>)customItemsDynamic);
            // If no Total key is present, FirstOrDefault yields a pair with a null value, so total
            // becomes null instead of throwing.
            int? total = (totalsKvp.Where((t) => t.Key == "Total").FirstOrDefault().Value as int?);
            objectLink.CustomItems = new CustomItemWrapper(customItemsKvp, currentPersonTimezone, new List<string>() {"NodeRelationId"}, custTableName: CustTableName, customSchema: customSchema);
            return new QueryResult<ObjectLink>() { Result = objectLink, Total = total };
        }

        public NodeRelationType GetByName(string linkName)
        {
            using (var scope = dbContext.GetScope())
            {
                // Matches the name against either the begin name or the end name. It returns null
                // when no row matches, and only the first row when several match.
                var relationType = scope.Connection.QueryFirstOrDefault<NodeRelationType>(
                        "select * from NodeRelationType where BeginName = @linkName or EndName = @linkName",
                        new { linkName },
                        transaction: scope.Transaction);

                return relationType;
            }
        }
    }
}
