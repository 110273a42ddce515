namespace Mimerex.API.AM.Model;

/// <summary>
/// A property of an object: the kind it is of (id, code, data type, NodeCust column), its value,
/// and how it may be edited (inherited, detected, from AD, selection only, unique). ClassId,
/// ClassIds and SampleString narrow a lookup of the kind's possible values.
/// </summary>
public partial class Property
{
    public int ObjectId { get; set; }
    public int? ParentNodeId { get; set; }
    public int KindId { get; set; }
    public int? ValueKindId { get; set; }
    public Kind.KindCode? KindCode { get; set; }
    public Kind.DataType KindDataType { get; set; }
    public string Name { get; set; }
    public string ColumnName { get; set; }
    public object Value { get; set; }
    public bool CanModify { get; set; }
    public bool IsFromAd { get; set; }
    public bool IsDetected { get; set; }
    public bool ValueIsSelectionOnly { get; set; }
    public bool IsUnique { get; set; }
    public bool HasGlobalScope { get; set; }
    public bool IsInheritable { get; set; }
    public int? ClassId { get; set; }
    public string ClassIds { get; set; }
    public string SampleString { get; set; }

    /// <summary>
    /// Whether the property is one of the asset values (availability, confidentiality, integrity)
    /// that the asset's risk level is computed from.
    /// </summary>
    public bool IsRiskManagementValue()
    {
        return KindCode == Kind.KindCode.Availability
            || KindCode == Kind.KindCode.Confidentiality
            || KindCode == Kind.KindCode.Integrity;
    }
}
