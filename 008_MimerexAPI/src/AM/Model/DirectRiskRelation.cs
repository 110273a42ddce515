namespace Mimerex.API.AM.Model;

/// <summary>
/// A threat-to-asset pair that has no direct risk relation yet, with the risk level it should get
/// (ObjectRiskManagementRepository.GetNewRiskManagementRelations).
/// </summary>
public class DirectRiskRelation
{
    /// <summary>Threat object id (the new relation's begin node).</summary>
    public int ThreatId { get; set; }

    /// <summary>Asset object id (the new relation's end node).</summary>
    public int AssetId { get; set; }

    public RiskLevelValue NewRelationRiskLevel { get; set; }
}
