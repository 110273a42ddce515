/*
 * Declares queries behind risk-management relations. They detect such relations, list new ones,
 * map existing ones to a RiskValue by int key, and return invalid ones as end-node and relation id
 * pairs. All members are synchronous.
 */
using Mimerex.API.AM.Model;

namespace Mimerex.API.AM.Repository.Interfaces;

public interface IObjectRiskManagementRepository
{
    bool IsRiskManagementRelation(int relationId);
    int GetDirectRiskManagementRelationId();
    List<DirectRiskRelation> GetNewRiskManagementRelations();
    Dictionary<int, RiskValue> GetExistingRiskManagementRelationsToUpdate();
    List<(int EndNodeId, int RelationId)> GetInvalidRiskManagementRelations();
    IEnumerable<CybersecurityParameters> GetAssetCybersecurityObjects();
}
