namespace Mimerex.API.AM.Model.CsvImport;

/// <summary>
/// How a CSV import runs: check or import, where the objects go and of which class, how values
/// are read, who imports and where progress is reported. RecordId is the Import record the run is
/// stored in (0 until it is created), HangfireJobIdentifier the background job that runs it.
/// </summary>
public class ImportCsvSettingsInternal
{
    public ImportAction Action { get; set; }
    public ImportOrigin Origin { get; set; }
    public bool ImportToDb { get; set; }
    public bool SkipCheck { get; set; }
    public bool SkipErrors { get; set; }
    public bool IncludeScrapped { get; set; }
    /// <summary>Class (kind) of the imported objects when the CSV has no class column.</summary>
    public string ImportObjectKind { get; set; }
    public int? ImportedObjectsParentId { get; set; }
    public int? ImportedByPersonId { get; set; }
    /// <summary>Columns that identify an existing object; null for the default ones.</summary>
    public string[] keyFields { get; set; }
    public string Separator { get; set; }
    public string DateTimeFormat { get; set; }
    public bool CopyRelations { get; set; }
    public int? CopyRelationsFromId { get; set; }
    /// <summary>Ticket that gets a recap of the objects created.</summary>
    public int? TicketId { get; set; }
    public string ConnectionString { get; set; }
    public string ServerName { get; set; }
    public string DbName { get; set; }
    public int RecordId { get; set; }
    public bool RunInBackground { get; set; }
    public string HangfireJobIdentifier { get; set; }
    public ImportCsvProgress ProgressReporter { get; set; } = new ImportCsvProgress();
}
