using System.IO;

namespace Mimerex.API.AM.Model.CsvImport;

/// <summary>
/// A CSV import: the CSV content and how to import it.
/// </summary>
public class ImportCsvSettings
{
    public Stream InputFileStream { get; set; }

    public ImportCsvSettingsInternal Settings { get; set; }
}
