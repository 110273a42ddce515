namespace Mimerex.API.SD.Model.XmlExport;

/// <summary>
/// A custom column (tColumn) as it is read for export, with its role's name.
/// </summary>
public class ColumnModel
{
    public int iColumnId { get; set; }
    public string sTable { get; set; }
    public string sColumn { get; set; }
    public string sTitle { get; set; }
    public string mDescription { get; set; }
    public bool Multiline { get; set; }
    public string DataType { get; set; }
    public int? DataLength { get; set; }
    public bool bUseColumnValue { get; set; }
    public double nOrder { get; set; }
    public bool Localize { get; set; }
    public string RoleName { get; set; }
    public int? Precision { get; set; }
    public bool IncludeInIntegrations { get; set; }
}
