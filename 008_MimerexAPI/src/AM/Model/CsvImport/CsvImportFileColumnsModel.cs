using System.Collections.Generic;

namespace Mimerex.API.AM.Model.CsvImport;

/// <summary>
/// The columns of a CSV file that can serve as key fields, and whether the import needs a class
/// because the file has no class column.
/// </summary>
public class CsvImportFileColumnsModel
{
    public List<string> ImportFileColumns { get; set; }
    public bool RequireObjectClass { get; set; }
}
