/*
 * Reads risk-management data for threat, vulnerability and asset nodes linked by NodeRelation
 * rows, where a relation type's behavior id marks it as threat-to-vulnerability,
 * vulnerability-to-asset or direct threat-to-asset. The queries for new, updated and invalid
 * relations each rebuild the threat→vulnerability→asset chains from live relations (RemovedDate
 * null) and compare them with the direct relations. They find chains with no direct relation,
 * direct relations whose stored level differs from the recomputed one, and direct relations that
 * no chain supports. A separate recursive query derives asset availability, confidentiality and
 * integrity along relation types flagged for cybersecurity. Each method opens its own scope and
 * runs one query on its connection and transaction.
 */
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.AM.Repository
{
    internal class ObjectRiskManagementRepository : RepositoryBase, IObjectRiskManagementRepository
    {
        public ObjectRiskManagementRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        /// <summary>
        /// True when the relation's type has one of the three risk behaviors. An unknown id or any
        /// other behavior yields no row, which reads as 0, so the result is false.
        /// </summary>
        public bool IsRiskManagementRelation(int relationId)
        {
            Log.Trace("{RelationId}", relationId);

            using var scope = dbContext.GetScope();

            // The behavior ids are constants interpolated into the text, while relationId stays a
            // parameter. Because the where clause tests nrt columns, rows the left join leaves
            // without a type are dropped.
            var sql = $@"
                    select 1 from NodeRelation nr 
                    left join NodeRelationType nrt on nr.NodeRelationTypeId = nrt.id 
                    where
                        nr.id = @relationId 
                        and nrt.NodeRelationTypeBehaviorId in
                        ({NodeRelationTypeBehavior.ThreatToVulnerabilityRelationId}, {NodeRelationTypeBehavior.VulnerabilityToAssetRelationId}, {NodeRelationTypeBehavior.DirectThreatToAssetRelation})";

            return scope.Connection.QuerySingleOrDefault<int>(sql, new { relationId }, scope.Transaction) > 0;
        }

        /// <summary>
        /// Returns the id of the relation type with the direct threat-to-asset behavior, or 0 when
        /// none exists; Dapper throws if several types share that behavior.
        /// </summary>
        public int GetDirectRiskManagementRelationId()
        {
            Log.Trace("");

            using var scope = dbContext.GetScope();

            const string sql = @"select id from NodeRelationType where NodeRelationTypeBehaviorId = @directRelationBehaviorId";

            return scope.Connection.QuerySingleOrDefault<int>(sql, new { directRelationBehaviorId = NodeRelationTypeBehavior.DirectThreatToAssetRelation }, scope.Transaction);
        }

        /// <summary>
        /// Lists threat and asset pairs that are linked through a vulnerability but have no direct
        /// relation yet, together with the risk level such a relation should get.
        /// </summary>
        public List<DirectRiskRelation> GetNewRiskManagementRelations()
        {
            Log.Trace("");

            using var scope = dbContext.GetScope();

            // The innermost subqueries join each live threat-to-vulnerability relation to each
            // live vulnerability-to-asset relation that starts at that vulnerability, turning the
            // chosen likelihood and exploit-probability options into their nOrder positions. Risk
            // is likelihood × probability × the asset's TotalAssetValue, and the largest risk per
            // threat and asset is banded: up to 16 is Level1, up to 31 Level2, up to 47 Level3,
            // and above that Level4. For example, 3 × 4 × 2.5 = 30 gives Level2. Chains with any
            // null factor are dropped, and only pairs whose left-joined NodeRelationCust row is
            // missing are kept.
            var sql = $@"
                    select 
	                    case
		                    when max(newRelations.NewRelationRiskLevel) <= 16 then {(int)RiskLevelValue.Level1}
		                    when max(newRelations.NewRelationRiskLevel) <= 31 then {(int)RiskLevelValue.Level2}
		                    when max(newRelations.NewRelationRiskLevel) <= 47 then {(int)RiskLevelValue.Level3}
		                    else {(int)RiskLevelValue.Level4}
	                    end NewRelationRiskLevel,
	                    newRelations.ThreatId,
	                    newRelations.AssetId
                    from (select
	                    subq.ThreatOccurrenceLikelihood * subq.ProbabilityOfVulnerabilityBeingExploited * nc.TotalAssetValue as NewRelationRiskLevel,
	                    isnull(nr.BeginNodeId, subq.Threat) ThreatId,
	                    isnull(nr.EndNodeId, subq.Asset) AssetId
                    from
	                    (select 
		                    nr.BeginNodeId Threat,
		                    (select cv.nOrder from tColumn c left join tColumnValue cv on c.iColumnId = cv.liColumnId where c.sColumn = N'ThreatOccurrenceLikelihood' and cv.iColumnValueId = nrc.ThreatOccurrenceLikelihood) ThreatOccurrenceLikelihood,
		                    vulnerabilityToAssetRelation.ProbabilityOfVulnerabilityBeingExploited,
		                    vulnerabilityToAssetRelation.EndNodeId Asset
	                    from NodeRelation nr
	                    left join NodeRelationCust nrc on nr.id = nrc.NodeRelationId
	                    left join NodeRelationType nrt on nr.NodeRelationTypeId = nrt.id
	                    join 
		                    (select 
			                    nr.BeginNodeId,
			                    nr.EndNodeId,
			                    (select cv.nOrder from tColumn c left join tColumnValue cv on c.iColumnId = cv.liColumnId where c.sColumn = N'ProbabilityOfVulnerabilityBeingExploited' and cv.iColumnValueId = nrc.ProbabilityOfVulnerabilityBeingExploited) ProbabilityOfVulnerabilityBeingExploited
		                    from NodeRelation nr
		                    left join NodeRelationCust nrc on nr.id = nrc.NodeRelationId
		                    left join NodeRelationType nrt on nr.NodeRelationTypeId = nrt.id
		                    where
			                    nrt.NodeRelationTypeBehaviorId = {NodeRelationTypeBehavior.VulnerabilityToAssetRelationId} and nr.RemovedDate is null) vulnerabilityToAssetRelation on nr.EndNodeId = vulnerabilityToAssetRelation.BeginNodeId
	                    where
		                    nrt.NodeRelationTypeBehaviorId={NodeRelationTypeBehavior.ThreatToVulnerabilityRelationId} and nr.RemovedDate is null) subq
                    left outer join NodeRelation nr on nr.BeginNodeId = subq.Threat and nr.EndNodeId = subq.Asset and nr.RemovedDate is null
                    left join NodeRelationCust nrc on nr.id = nrc.NodeRelationId
                    left join NodeCust nc on isnull(nr.EndNodeId, subq.Asset) = nc.NodeId
                    where NodeRelationId is null) newRelations
                    where newRelations.NewRelationRiskLevel is not null
                    group by newRelations.ThreatId, newRelations.AssetId";

            // No parameters are passed, because every value the SQL needs is either interpolated
            // or read from tables.
            return scope.Connection.Query<DirectRiskRelation>(sql, null, scope.Transaction).ToList();
        }

        /// <summary>
        /// Returns a map from relation id to new risk level for direct relations whose stored
        /// RiskLevel differs from the level recomputed from their current chains.
        /// </summary>
        public Dictionary<int, RiskValue> GetExistingRiskManagementRelationsToUpdate()
        {
            Log.Trace("");

            using var scope = dbContext.GetScope();

            // Uses the same chains and banding as the new-relation query, but keeps only pairs
            // that already have a live direct relation with a NodeRelationCust row. The stored
            // level is the nOrder of the relation's RiskLevel option, so the having clause assumes
            // that RiskLevelValue's integers lie on that same scale. A relation whose stored level
            // is null is not returned, since NULL <> x is never true. Chains through different
            // vulnerabilities collapse to one row per relation by taking their maximum risk.
            var sql = $@"
                select
	                updateRelations.RelationId,
	                case
		                when max(updateRelations.RiskLevelValue) <= 16 then {(int)RiskLevelValue.Level1}
		                when max(updateRelations.RiskLevelValue) <= 31 then {(int)RiskLevelValue.Level2}
		                when max(updateRelations.RiskLevelValue) <= 47 then {(int)RiskLevelValue.Level3}
		                else {(int)RiskLevelValue.Level4}
	                end RiskLevelValue
                from 
                (
                select
	                nr.id RelationId,
	                (select top 1 cv.nOrder from tColumn c left join tColumnValue cv on c.iColumnId = cv.liColumnId where c.sColumn = 'RiskLevel' and c.sTable = 'NodeRelationCust' and cv.iColumnValueId = nrc.RiskLevel) OldRelationRiskLevel,
	                subq.ThreatOccurrenceLikelihood * subq.ProbabilityOfVulnerabilityBeingExploited * nc.TotalAssetValue as RiskLevelValue,
	                subq.ThreatOccurrenceLikelihood, subq.ProbabilityOfVulnerabilityBeingExploited,
	                nr.BeginNodeId ThreatId,
	                nr.EndNodeId AssetId
                from
	                (select 
		                nr.BeginNodeId Threat,
		                (select cv.nOrder from tColumn c left join tColumnValue cv on c.iColumnId = cv.liColumnId where c.sColumn = N'ThreatOccurrenceLikelihood' and cv.iColumnValueId = nrc.ThreatOccurrenceLikelihood) ThreatOccurrenceLikelihood,
		                vulnerabilityToAssetRelation.ProbabilityOfVulnerabilityBeingExploited,
		                vulnerabilityToAssetRelation.EndNodeId Asset
	                from NodeRelation nr
	                left join NodeRelationCust nrc on nr.id = nrc.NodeRelationId
	                left join NodeRelationType nrt on nr.NodeRelationTypeId = nrt.id
	                join 
		                (select 
			                nr.BeginNodeId,
			                nr.EndNodeId,
			                (select cv.nOrder from tColumn c left join tColumnValue cv on c.iColumnId = cv.liColumnId where c.sColumn = N'ProbabilityOfVulnerabilityBeingExploited' and cv.iColumnValueId = nrc.ProbabilityOfVulnerabilityBeingExploited) ProbabilityOfVulnerabilityBeingExploited
		                from NodeRelation nr
		                left join NodeRelationCust nrc on nr.id = nrc.NodeRelationId
		                left join NodeRelationType nrt on nr.NodeRelationTypeId = nrt.id
		                where
			                nrt.NodeRelationTypeBehaviorId = {NodeRelationTypeBehavior.VulnerabilityToAssetRelationId} and nr.RemovedDate is null) vulnerabilityToAssetRelation on nr.EndNodeId = vulnerabilityToAssetRelation.BeginNodeId
	                where
		                nrt.NodeRelationTypeBehaviorId={NodeRelationTypeBehavior.ThreatToVulnerabilityRelationId} and nr.RemovedDate is null) subq
                left outer join NodeRelation nr on nr.BeginNodeId = subq.Threat and nr.EndNodeId = subq.Asset and nr.RemovedDate is null
                left join NodeRelationCust nrc on nr.id = nrc.NodeRelationId
                left join NodeCust nc on nr.EndNodeId = nc.NodeId
                where NodeRelationId is not null
                ) updateRelations
                where updateRelations.RiskLevelValue is not null
                group by updateRelations.RelationId, updateRelations.OldRelationRiskLevel
                having 
                updateRelations.OldRelationRiskLevel <> 
	                case
		                when max(updateRelations.RiskLevelValue) <= 16 then {(int)RiskLevelValue.Level1}
		                when max(updateRelations.RiskLevelValue) <= 31 then {(int)RiskLevelValue.Level2}
		                when max(updateRelations.RiskLevelValue) <= 47 then {(int)RiskLevelValue.Level3}
		                else {(int)RiskLevelValue.Level4}
	                end
            ";

            // Each row fills a (RelationId, RiskLevelValue) tuple by column position, and the
            // tuples are then keyed by RelationId.
            return scope.Connection.Query<(int RelationId, RiskValue RiskLevelValue)>(sql, null, scope.Transaction).ToDictionary();
        }

        /// <summary>
        /// Lists live direct threat-to-asset relations for which no live threat→vulnerability→asset
        /// chain connects the same two nodes, returning the asset node id and the relation id.
        /// </summary>
        public List<(int EndNodeId, int RelationId)> GetInvalidRiskManagementRelations()
        {
            Log.Trace("");

            using var scope = dbContext.GetScope();

            // The subquery rebuilds every chain as Threat, Vulnerability and Asset. Joining it on
            // the relation's begin and end nodes and then requiring a null Vulnerability keeps
            // only direct relations with no matching chain. Because the where clause tests nr
            // columns, chain rows with no relation fall away, so the full join acts as a left join
            // here.
            var sql = $@"
                    select
                        nr.EndNodeId,
	                    nr.id
                    from NodeRelation nr
                    left join tblNode n1 on n1.intNodeId = nr.BeginNodeId
                    left join tblNode n2 on n2.intNodeId = nr.EndNodeId
                    left join NodeRelationType nrt on nr.NodeRelationTypeId = nrt.id
                    full join (select 
		                    nr.BeginNodeId Threat,
		                    nr.EndNodeId Vulnerability,
		                    vulnerabilityToAssetRelation.EndNodeId Asset
	                    from NodeRelation nr
	                    left join NodeRelationCust nrc on nr.id = nrc.NodeRelationId
	                    left join NodeRelationType nrt on nr.NodeRelationTypeId = nrt.id
	                    left join NodeRelationTypeBehavior nrtb on nrt.NodeRelationTypeBehaviorId = nrtb.id
	                    join 
		                    (select 
			                    nr.BeginNodeId,
			                    nr.EndNodeId
		                    from NodeRelation nr
		                    left join NodeRelationCust nrc on nr.id = nrc.NodeRelationId
		                    left join NodeRelationType nrt on nr.NodeRelationTypeId = nrt.id
		                    left join NodeRelationTypeBehavior nrtb on nrt.NodeRelationTypeBehaviorId = nrtb.id
		                    where
			                    nrtb.id = {NodeRelationTypeBehavior.VulnerabilityToAssetRelationId} and nr.RemovedDate is null) vulnerabilityToAssetRelation on nr.EndNodeId = vulnerabilityToAssetRelation.BeginNodeId
	                    where
		                    nrtb.id = {NodeRelationTypeBehavior.ThreatToVulnerabilityRelationId} and nr.RemovedDate is null) subRelations on subRelations.Threat = nr.BeginNodeId and subRelations.Asset = nr.EndNodeId
                    where
	                    nrt.NodeRelationTypeBehaviorId = {NodeRelationTypeBehavior.DirectThreatToAssetRelation}
	                    and nr.RemovedDate is null
	                    and subRelations.Vulnerability is null";

            // The two columns fill the tuple in select order: EndNodeId first, then id.
            return scope.Connection.Query<(int EndNodeId, int RelationId)>(sql, null, scope.Transaction).ToList();
        }


        /// <summary>
        /// Finds nodes whose stored cybersecurity values no longer match the values derived along
        /// live relation types flagged DeterminesParametersOfCybersecurity.
        /// </summary>
        public IEnumerable<CybersecurityParameters> GetAssetCybersecurityObjects()
        {
            Log.Trace("");

            using var scope = dbContext.GetScope();

            // AllRelations is a recursive CTE that pairs each start node of a live flagged
            // relation with every node reachable from it through further live flagged relations.
            // The first part takes, per start node, the maximum Availability, Confidentiality and
            // Integrity over reachable end nodes that have no outgoing flagged relation, and
            // returns the node when any stored value, with null read as 0, differs.
            // TotalAssetValue is the plain average with nulls read as 0: leaves with Availability
            // 3 and 1, Confidentiality 2 and no Integrity give (3 + 2 + 0) / 3 ≈ 1.67.
            const string sql = @"
                    WITH AllRelations(BeginNodeId, EndNodeId)
                    AS
                    (
	                    SELECT NR.BeginNodeId, NR.EndNodeId
	                    from NodeRelation NR
	                    join NodeRelationType NRT on NRT.id = NR.NodeRelationTypeId
	                    where
		                    NRT.DeterminesParametersOfCybersecurity = 1
		                    and NR.RemovedDate is null
	
	                    UNION ALL
	
	                    SELECT AR.BeginNodeId, NR.EndNodeId
	                    from NodeRelation NR
	                    join AllRelations AR on AR.EndNodeId = NR.BeginNodeId
	                    join NodeRelationType NRT on NRT.id = NR.NodeRelationTypeId
	                    where
		                    NRT.DeterminesParametersOfCybersecurity = 1
		                    and NR.RemovedDate is null
                    )

                    select
	                    sub.*, 
	                    TotalAssetValue = (cast(isnull(sub.[Availability], 0) as float) + cast(isnull(sub.Confidentiality, 0) as float) + cast(isnull(sub.Integrity, 0) as float)) / 3
                    from (
	                    select
		                    AR.BeginNodeId  NodeId,
                            max(nc.[Availability]) [Availability],
                            max(nc.[Confidentiality]) Confidentiality,
                            max(nc.[Integrity]) Integrity
	                    from AllRelations AR
	                    join tblNode BN on BN.intNodeId = AR.BeginNodeId
	                    join tblNode EN on EN.intNodeId = AR.EndNodeId
	                    join NodeCust nc on nc.NodeId= EN.intNodeId
	                    where not exists(select top 1 1 
					                    from NodeRelation S_NR
					                    join NodeRelationType S_NRT on S_NRT.id = S_NR.NodeRelationTypeId
					                    where
						                    S_NRT.DeterminesParametersOfCybersecurity = 1
						                    and S_NR.RemovedDate is null
						                    and S_NR.BeginNodeId = AR.EndNodeId)
	                    group by AR.BeginNodeId, BN.txtName
                    ) sub
                    join NodeCust nc ON nc.NodeId = sub.NodeId
                    where
	                    isnull(nc.[Availability], 0) != sub.Availability
	                    or isnull(nc.[Confidentiality], 0) != sub.Confidentiality
	                    or isnull(nc.[Integrity], 0) != sub.Integrity

                    union

                    select sub2.*
                    from (
                        select 
                            sub.*, 
                            TotalAssetValue = (cast(isnull(sub.[Availability], 0) as float) + cast(isnull(sub.Confidentiality, 0) as float) + cast(isnull(sub.Integrity, 0) as float)) / 3
                        from (
                            SELECT EN.intNodeId as NodeId,
			                    nc.[Availability] [Availability],
			                    nc.[Confidentiality] Confidentiality,
			                    nc.[Integrity] Integrity
		                    from NodeRelation NR
		                    join NodeRelationType NRT on NRT.id = NR.NodeRelationTypeId
		                    join tblNode EN on EN.intNodeId = NR.EndNodeId
		                    join NodeCust nc on nc.NodeId = EN.intNodeId
		                    where NRT.DeterminesParametersOfCybersecurity = 1
			                    and NR.RemovedDate is null
			                    and not exists(select top 1 1 
							                    from NodeRelation S_NR
							                    join NodeRelationType S_NRT on S_NRT.id = S_NR.NodeRelationTypeId
							                    where S_NRT.DeterminesParametersOfCybersecurity = 1
								                    and S_NR.RemovedDate is null
								                    and S_NR.BeginNodeId = NR.EndNodeId)
                        ) sub
                    ) sub2
                    join NodeCust nc on nc.NodeId = sub2.NodeId
                    where  round(isnull(nc.TotalAssetValue, 0), 2) != round(sub2.TotalAssetValue, 2)";

            // The second part of the union returns those leaf end nodes themselves when their
            // stored TotalAssetValue, rounded to two decimals, differs from the average of their
            // own three values; the union drops rows that appear in both parts. Dapper buffers
            // results by default, so all rows are read before the scope is disposed on return.
            return scope.Connection.Query<CybersecurityParameters>(sql, null, scope.Transaction);
        }
    }
}
