using System.Collections.Generic;

namespace Mimerex.API.AM.Model.CsvImport;

/// <summary>
/// How one CSV row would be imported: a new or an existing object, its class, and the properties
/// it would get.
/// </summary>
public class ObjectPreview
{
    /// <summary>Zero-based index of the row in the CSV data.</summary>
    public int RowPositionInDataTable { get; set; }
    public bool IsNew { get; set; }
    public int ExistingNodeId { get; set; }
    public int ClassId { get; set; }
    public string ClassName { get; set; }
    /// <summary>Generated properties (sequences) get values when the object is created.</summary>
    public bool ShouldGenerateValues { get; set; }
    public List<Property> Properties { get; set; } = new List<Property>();
}
