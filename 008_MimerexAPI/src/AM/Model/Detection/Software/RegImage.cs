namespace Mimerex.API.AM.Model.Detection.Software;

/// <summary>
/// A registry rule of the software library (tblRegImage), as GetRegistryImages loads it: the
/// texts lowercased, each a pattern (SQL LIKE) or empty; the version fields a range. Compared
/// against <see cref="SwEvalDataReg"/>.
/// </summary>
public class RegImage
{
    public int Id { get; set; }
    public string? DisplayName { get; set; }
    public string? Publisher { get; set; }
    public string? DisplayVersion { get; set; }
    public string? Path { get; set; }
    public int? Language { get; set; }
    public int? VersionMajorHi { get; set; }
    public int? VersionMajorLo { get; set; }
    public int? VersionMinorHi { get; set; }
    public int? VersionMinorLo { get; set; }
    public string? Comments { get; set; }
}
