namespace Mimerex.API.AM.Model.Detection.Software;

/// <summary>
/// A stored software entry (uninstall record or file) found by its hash, with the lowercased
/// signature of its fields that a scanned entry is matched by.
/// </summary>
public class HashCheckEntity
{
    public long Id { get; set; }
    public byte[] Hash { get; set; }
    public string CsvSignature { get; set; }
}
