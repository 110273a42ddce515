/*
 * Declares data access for relations between objects: reading, creating and removing NodeRelation
 * records, checking a proposed begin-to-end relation against duplicate, one-to-many and cycle
 * conditions, and maintaining relation fields. Every member is synchronous except the two count
 * queries, which return Task<int> and take a CancellationToken.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Repository.Interfaces;

public interface IObjectRelationRepository
{
    NodeRelation GetById(int relationId);
    void Remove(NodeRelation relation);
    int Create(NodeRelation relation);
    int GetDuplicateRelation(int beginObjectId, int endObjectId, int relationId, int relationTypeId);
    bool IsOneToManyViolated(int endObjectId, int relationId, int relationTypeId);
    bool IsCycleConditionViolated(int beginObjectId, int endObjectId, int relationId, int relationTypeId);
    ObjectRelationModel GetRelationNames(int beginObjectId, int endObjectId, int relationTypeId);
    /// <summary>
    /// Both filters are nullable and default to null, so a caller may pass neither, one or both.
    /// </summary>
    void RecalcRequiredRelationFields(int? nodeRelationType = null, int? nodeRelationId = null);
    IEnumerable<tColumn> GetMandatoryFieldsForType(int nodeRelationTypeId);
    NodeRelationType GetTypeByBehaviorId(NodeRelationTypeBehavior.Behavior behavior);
    RiskValue? GetHighestRiskRelationValue(int assetId);
    IEnumerable<NodeRelation> GetRelationsByNodeId(int nodeId);
    Task<int> GetRiskManagementRelationTypesCountAsync(CancellationToken cancellationToken);
    Task<int> GetObjectsWithCopiedRelationsCountAsync(CancellationToken cancellationToken);
    /// <summary>
    /// The fields to copy are given by name in columns, between relations identified by the from
    /// and to ids.
    /// </summary>
    void CopyRelationFields(int from, int to, IEnumerable<string> columns);
}
