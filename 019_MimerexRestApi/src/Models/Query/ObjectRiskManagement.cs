/*
 * Reports an object's risk assessment as text. It holds confidentiality, integrity and
 * availability values alongside a security category, a total asset value and a risk level.
 */
using Mimerex.API.Data.Representations.CMDB;

namespace Mimerex.RestApi.Models.Query;

[DataContract]
public class ObjectRiskManagement : QueryModelBase
{
    [DataMember(Name = "Object_x0020_name")]
    public virtual string? ObjectName { get; set; }

    [DataMember(Name = "Object_x0020_kind")]
    public virtual string? ObjectKind { get; set; }

    [DataMember(Name = "Asset_x0020_cyber_x0020_security_x0020_category")]
    public virtual string? AssetCyberSecurityCategory { get; set; }

    [DataMember(Name = nameof(ObjectRiskManagementRepresentation.Confidentiality))]
    public virtual string? Confidentiality { get; set; }

    [DataMember(Name = nameof(ObjectRiskManagementRepresentation.Integrity))]
    public virtual string? Integrity { get; set; }

    [DataMember(Name = nameof(ObjectRiskManagementRepresentation.Availability))]
    public virtual string? Availability { get; set; }

    /// <summary>
    /// Total asset value and risk level are strings, so this model does no numeric parsing or range
    /// checking on them.
    /// </summary>
    [DataMember(Name = "Total_x0020_asset_x0020_value")]
    public virtual string? TotalAssetValue { get; set; }

    [DataMember(Name = "Risk_x0020_level")]
    public virtual string? RiskLevel { get; set; }
}
