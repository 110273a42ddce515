using System.Collections.Generic;
using System.Text;
using Mimerex.API.Utils;

namespace Mimerex.API.AM.Model.CsvImport;

/// <summary>
/// Progress of a CSV import: percentage, whether the check finished and failed, the messages so
/// far (also written to TextWriter when one is given), the preview of the objects and the first
/// object created.
/// </summary>
public class ImportCsvProgress
{
    public int Percentage { get; set; }
    public bool CheckFinished { get; set; }
    public bool Error { get; set; }
    public StringBuilder OutputBuffer { get; set; } = new StringBuilder();
    public IFormattedTextWriter TextWriter { get; set; }
    public List<ObjectPreview> Preview { get; set; } = new List<ObjectPreview>();
    public int CreatedObjectId { get; set; }
    // As the stored import record (Import) has them, for the web app's progress page.
    public bool ImportFinished { get; set; }
    public int CreatedAmount { get; set; }
    public int UpdatedAmount { get; set; }
}
