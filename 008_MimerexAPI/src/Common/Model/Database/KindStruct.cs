namespace Mimerex.API.Common.Model.Database;

/// <summary>
/// A property kind ranked for the reporting views (IQueryViewUpdaterRepository.GetPropertyKinds):
/// its id, name, data type, localized names and NodeCust column. As text it is the kind id, which
/// names its pivot column.
/// </summary>
public class KindStruct
{
    public int propertyKindCount { get; set; }
    public int lintKindId { get; set; }
    public string txtKind { get; set; }
    public int KindDataTypeId { get; set; }
    public string KindNameCsy { get; set; }
    public string KindNameDeu { get; set; }
    public string KindNameEnu { get; set; }
    public string KindColumnName { get; set; }

    public override string ToString()
    {
        return lintKindId.ToString();
    }

    /// <summary>The pivoted PROP column that holds this kind's value.</summary>
    public string ToStringName()
    {
        return "PROP.[" + lintKindId + "]";
    }
}
