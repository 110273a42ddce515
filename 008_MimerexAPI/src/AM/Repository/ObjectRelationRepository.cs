/*
 * Reads and writes NodeRelation rows, each joining a begin node to an end node under a relation
 * type, plus the lookups used to validate them. A relation counts as live only while RemovedDate
 * is null, and the duplicate, one-to-many and cycle checks take the current relation id so that an
 * edited relation is not matched against itself. Every method opens a scope from dbContext and
 * runs on that scope's connection and transaction, so calls made within one outer transaction see
 * each other's uncommitted writes. The other queries read Mimerex's own tables for mandatory
 * fields, behavior types, risk levels and copied relation fields.
 */
using System.Data;
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;
using static Mimerex.API.Common.Model.Database.NodeRelationTypeBehavior;

namespace Mimerex.API.AM.Repository
{
    internal class ObjectRelationRepository : RepositoryBase, IObjectRelationRepository
    {
        public ObjectRelationRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        /// <summary>
        /// Looks up by key through Dapper.Contrib; returns null when no row has that id.
        /// </summary>
        public NodeRelation? GetById(int relationId)
        {
            Log.Trace("{RelationId}", relationId);
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Get<NodeRelation>(relationId, transaction: scope.Transaction);
            }
        }

        /// <summary>
        /// Writes the entity's current values back with an UPDATE instead of deleting the row. The
        /// other queries here treat a row with a non-null RemovedDate as gone.
        /// </summary>
        public void Remove(NodeRelation relation)
        {
            Log.Trace("");
            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Update(relation, transaction: scope.Transaction);
            }
        }

        public int Create(NodeRelation relation)
        {
            Log.Trace("");
            using (var scope = dbContext.GetScope())
            {
                // Contrib's Insert returns the new identity as a long, narrowed here to int.
                return (int)scope.Connection.Insert(relation, transaction: scope.Transaction);
            }
        }

        /// <summary>
        /// Returns the id of a live relation that would duplicate the given pair, or 0 when there
        /// is none. Pass 0 as relationId for a new relation. For a non-directional type,
        /// orientation is ignored. For example, with begin 5 and end 7, an existing row running 7
        /// to 5 of the same type matches. A directional type matches only rows running 5 to 7.
        /// </summary>
        public int GetDuplicateRelation(int beginObjectId, int endObjectId, int relationId, int relationTypeId)
        {
            Log.Trace("{BeginObjectId} {EndObjectId} {RelationId} {RelationTypeId}", beginObjectId, endObjectId, relationId, relationTypeId);
            string sql = @"
                SELECT TOP 1 id FROM
                (
                    SELECT NodeRelation.id
                    FROM NodeRelation
                    LEFT JOIN NodeRelationType ON NodeRelation.NodeRelationTypeId = NodeRelationType.id
                    WHERE Directional = 0
                        AND (
                            (BeginNodeId = @beginObjectId AND EndNodeId = @endObjectId AND NodeRelationTypeId = @relationTypeId)
                            OR (BeginNodeId = @endObjectId AND EndNodeId = @beginObjectId AND NodeRelationTypeId = @relationTypeId)
                        )
		                AND NodeRelation.id <> isnull(@relationId,0) 
		                AND NodeRelation.RemovedDate is null 
	                UNION
                    SELECT NodeRelation.id
                    FROM NodeRelation 
                    LEFT JOIN NodeRelationType ON NodeRelation.NodeRelationTypeId = NodeRelationType.id 
                    WHERE Directional = 1 
                        AND BeginNodeId = @beginObjectId AND EndNodeId = @endObjectId AND NodeRelationTypeId = @relationTypeId 
		                AND NodeRelation.id <> isnull(@relationId,0) 
		                AND NodeRelation.RemovedDate is null 
                ) AS CombinedResults";

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.QuerySingleOrDefault<int>(sql,
                    new
                    {
                        beginObjectId,
                        endObjectId,
                        relationId,
                        relationTypeId
                    }, transaction: scope.Transaction);
            }
        }

        /// <summary>
        /// For one-to-many types, an end node may have only one live begin node. The check reports
        /// true when another relation of this type, other than relationId, already ends at
        /// endObjectId. ISNULL turns "no such row" into a BeginNodeId of 0, which maps to false.
        /// </summary>
        public bool IsOneToManyViolated(int endObjectId, int relationId, int relationTypeId)
        {
            Log.Trace("{EndObjectId} {RelationId} {RelationTypeId}", endObjectId, relationId, relationTypeId);
            string sql = @"SELECT ISNULL((SELECT TOP 1 BeginNodeId 
                                FROM NodeRelation 
                                LEFT JOIN NodeRelationType ON NodeRelation.NodeRelationTypeId = NodeRelationType.id 
                                WHERE OneToMany = 1 AND EndNodeId = @endObjectId AND NodeRelationTypeId = @relationTypeId 
                                AND NodeRelation.id <> @relationId
                                AND NodeRelation.RemovedDate is null), 0) as BeginNodeId";

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.QuerySingleOrDefault<int>(sql, new { endObjectId, relationId, relationTypeId }, transaction: scope.Transaction) > 0;
            }
        }

        /// <summary>
        /// Delegates the graph walk to the database function fnCheckRelCyclesNode; any positive
        /// count it returns is treated as a violation.
        /// </summary>
        public bool IsCycleConditionViolated(int beginObjectId, int endObjectId, int relationId, int relationTypeId)
        {
            Log.Trace("{BeginObjectId} {EndObjectId} {RelationId} {RelationTypeId}", beginObjectId, endObjectId, relationId, relationTypeId);
            string sql = "select dbo.fnCheckRelCyclesNode(isnull(@relationId,0), @beginObjectId, @endObjectId, @relationTypeId) as cnt";

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.QuerySingleOrDefault<int>(sql, new
                {
                    beginObjectId,
                    endObjectId,
                    relationId,
                    relationTypeId
                }, transaction: scope.Transaction) > 0;
            }
        }

        /// <summary>
        /// Returns null when the relation type id does not exist. The node joins are LEFT joins, so
        /// a missing begin or end node still yields a row, with a null object name.
        /// </summary>
        public ObjectRelationModel? GetRelationNames(int beginObjectId, int endObjectId, int relationTypeId)
        {
            Log.Trace("{BeginObjectId} {EndObjectId} {RelationTypeId}", beginObjectId, endObjectId, relationTypeId);
            string sql = $@"SELECT NR.BeginName BeginRelationName, NR.EndName EndRelationName, NR.BeginName + ' - ' + NR.EndName RelationFullName, N1.txtName BeginObjectName, N2.txtName EndObjectName FROM NodeRelationType NR 
				                LEFT JOIN tblNode N1 ON N1.intNodeId = @beginObjectId 
				                LEFT JOIN tblNode N2 ON N2.intNodeId = @endObjectId 
				                WHERE id = @relationTypeId";

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.QuerySingleOrDefault<ObjectRelationModel>(sql,
                    new
                    {
                        beginObjectId,
                        endObjectId,
                        relationTypeId
                    }, transaction: scope.Transaction);
            }
        }

        /// <summary>
        /// Either argument may be null. The stored procedure receives both values as they are, and
        /// any outcome is left in the database.
        /// </summary>
        public void RecalcRequiredRelationFields(int? nodeRelationType, int? nodeRelationId)
        {
            using (var scope = dbContext.GetScope())
            {
                string sql = @"exec spRequiredRelationFieldsCheck @nodeRelationType, @nodeRelationId";
                scope.Connection.Execute(sql, new { nodeRelationType, nodeRelationId }, transaction: scope.Transaction);
            }
        }

        public IEnumerable<tColumn> GetMandatoryFieldsForType(int nodeRelationTypeId)
        {
            using (var scope = dbContext.GetScope())
            {
                string sql = @"
                    select c.* from NodeRelationTypeColumn nr
                    join tColumn c on nr.ColumnId=c.iColumnId
                    where NodeRelationTypeId = @nodeRelationTypeId and nr.IsMandatory=1";

                // Buffered reading loads all rows into memory before the scope, and with it the
                // connection, is disposed on return.
                return scope.Connection.Query<tColumn>(sql, new { nodeRelationTypeId }, transaction: scope.Transaction, buffered: true);
            }
        }

        /// <summary>
        /// The enum is sent as its underlying integer. When several types share a behavior, the
        /// first row the server returns wins, and null is returned when none match.
        /// </summary>
        public NodeRelationType? GetTypeByBehaviorId(Behavior behavior)
        {
            Log.Trace("{Behavior}", behavior);
            using (var scope = dbContext.GetScope())
            {
                string sql = @"
            SELECT NRT.*
            FROM NodeRelationType NRT
            WHERE NRT.NodeRelationTypeBehaviorId = @behavior";

                return scope.Connection.QueryFirstOrDefault<NodeRelationType>(sql, new { behavior }, transaction: scope.Transaction);
            }
        }

        /// <summary>
        /// Yields the largest nOrder among the risk-level column values on live risk-management
        /// relations that end at the asset. With no such relations, MAX still returns one NULL row,
        /// which maps to null. The behavior id is inlined as an integer literal, not passed as a
        /// parameter.
        /// </summary>
        public RiskValue? GetHighestRiskRelationValue(int assetId)
        {
            Log.Trace("{AssetId}", assetId);
            using (var scope = dbContext.GetScope())
            {
                string sql = $@"
                select MAX(cv.nOrder)
                from NodeRelation nr
                left join NodeRelationCust nrc on nr.id = nrc.NodeRelationId  
                left join NodeRelationType nrt on nr.NodeRelationTypeId = nrt.id
                left join tColumnValue cv on nrc.RiskLevel = cv.iColumnValueId
                where 
	                nr.EndNodeId = @assetId
	                AND nr.RemovedDate IS NULL 
	                AND nrt.NodeRelationTypeBehaviorId = {(int)Behavior.RiskManagement}";

                return scope.Connection.QuerySingleOrDefault<RiskValue?>(sql, new { assetId }, transaction: scope.Transaction);
            }
        }

        /// <summary>
        /// `using var` keeps the scope open until the awaited count finishes.
        /// </summary>
        public async Task<int> GetRiskManagementRelationTypesCountAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");
            using var scope = dbContext.GetScope();
            return await scope.Connection.ExecuteScalarAsync<int>(
                new CommandDefinition(@"
                select count(1) cnt from NodeRelationType where DeterminesParametersOfCybersecurity = 1",
                    transaction: scope.Transaction, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Returns live relations with the node at either end, leaving out relation types whose
        /// behavior id is 4. Only the id, both node ids and the type id are filled in.
        /// </summary>
        public IEnumerable<NodeRelation> GetRelationsByNodeId(int nodeId)
        {
            Log.Trace("{NodeId}", nodeId);
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<NodeRelation>(
                    @"select nr.id, nr.BeginNodeId, nr.EndNodeId, nr.NodeRelationTypeId
            from NodeRelation nr
            join NodeRelationType nrt on nr.NodeRelationTypeId = nrt.id
            where (nr.BeginNodeId = @nodeId or nr.EndNodeId = @nodeId) and nr.RemovedDate is null and nrt.NodeRelationTypeBehaviorId != 4",
                    new { nodeId },
                    transaction: scope.Transaction);
            }
        }

        /// <summary>
        /// Counts only history rows whose intFlags equals that flag exactly, so rows that combine
        /// it with other bits are not counted.
        /// </summary>
        public async Task<int> GetObjectsWithCopiedRelationsCountAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");
            using var scope = dbContext.GetScope();
            return await scope.Connection.ExecuteScalarAsync<int>(
                new CommandDefinition($@"
                select count(1) from tblHistory where intFlags = {(int)ModulFlags.FLAG_NODERELATION_FROM_TEMPLATE}",
                    transaction: scope.Transaction, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Builds the SET list from the column names, bracket-quoting each one and doubling any
        /// ']'. For example, ["Risk", "Note"] becomes "dest.[Risk] = src.[Risk], dest.[Note] =
        /// src.[Note]". Every NodeRelationCust row of relation `to` then takes those values from
        /// the row of relation `from`. When no source row exists, the join matches nothing and no
        /// row changes.
        /// </summary>
        public void CopyRelationFields(int from, int to, IEnumerable<string> columns)
        {
            Log.Trace("{From} {To} {ColumnsCount}", from, to, columns?.Count() ?? 0);
            string setClause = string.Join(", ",
            columns.Select(c => $"dest.[{c?.Replace("]", "]]")}] = src.[{c?.Replace("]", "]]")}]"));

            using (var scope = dbContext.GetScope())
            {
                string sql = @"
                update dest
                set " + setClause + @"
                from NodeRelationCust dest
                join NodeRelationCust src on src.NodeRelationId = @fromId
                where dest.NodeRelationId = @toId
             ";

                scope.Connection.Execute(sql, new { fromId = from, toId = to, setClause }, transaction: scope.Transaction);
            }
        }
    }
}
