namespace Mimerex.API.AM.Model.Detection.Software;

/// <summary>
/// A file (key) rule of the software library (tblFileImage), as GetFileImages loads it: the
/// texts lowercased, each a pattern (SQL LIKE) or empty; the version parts ranges. Compared
/// against <see cref="SwEvalDataFile"/>.
/// </summary>
public class FileImage
{
    public int Id { get; set; }
    public string? OriginalFilename { get; set; }
    public string? CompanyName { get; set; }
    public string? ProductName { get; set; }
    public string? Extension { get; set; }
    public string? Name { get; set; }
    public int? Size { get; set; }
    public string? ProductVersion { get; set; }
    public int? Language { get; set; }
    public string? FileDescription { get; set; }
    public int? ProductVersionMSLo { get; set; }
    public int? ProductVersionLSLo { get; set; }
    public int? ProductVersionMSHi { get; set; }
    public int? ProductVersionLSHi { get; set; }
    public string? Comments { get; set; }
    public string? FileVersion { get; set; }
    public int? FileVersionMSLo { get; set; }
    public int? FileVersionLSLo { get; set; }
    public int? FileVersionMSHi { get; set; }
    public int? FileVersionLSHi { get; set; }
    public string? InternalName { get; set; }
}
