namespace Mimerex.API.AM.Model;

/// <summary>
/// Availability, confidentiality and integrity an object should have, derived over relations
/// that determine cybersecurity parameters, where they differ from what NodeCust holds
/// (ObjectRiskManagementRepository.GetAssetCybersecurityObjects).
/// </summary>
public class CybersecurityParameters
{
    public int NodeId { get; set; }

    public int? Availability { get; set; }

    public int? Confidentiality { get; set; }

    public int? Integrity { get; set; }

    /// <summary>Mean of the three values, nulls counted as 0.</summary>
    public double TotalAssetValue { get; set; }
}
