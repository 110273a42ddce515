/*
 * Plain data holders for one detected registry entry (SwEvalDataReg) or one file's name, size and
 * version fields (SwEvalDataFile), sharing an Id through SwEvalDataBase.
 * SwEvalSwLibrary.FindBestImageId compares their fields against image patterns.
 */
namespace Mimerex.API.AM.Model.Detection.Software;

public class SwEvalDataBase
{
    public int Id { get; set; }
}

public class SwEvalDataFile : SwEvalDataBase
{
    public string? Extension { get; set; }
    public string? Name { get; set; }
    public int? Size { get; set; }
    public string? CompanyName { get; set; }
    public string? ProductName { get; set; }
    public string? ProductVersion { get; set; }
    /// <summary>
    /// Non-nullable, so an unset value is 0 and is compared as 0, where a null would fail against a
    /// set image value.
    /// </summary>
    public int Language { get; set; }
    public string? FileDescription { get; set; }
    /// <summary>
    /// Compared against inclusive Lo/Hi ranges rather than for equality, like the other Ms/Ls
    /// fields here and VersionMajor/VersionMinor in SwEvalDataReg.
    /// </summary>
    public int? ProductVersionMs { get; set; }
    public int? ProductVersionLs { get; set; }
    public string? Comments { get; set; }
    public string? FileVersion { get; set; }
    public int? FileVersionMs { get; set; }
    public int? FileVersionLs { get; set; }
    public string? InternalName { get; set; }
    public string? OriginalFilename { get; set; }
}

public class SwEvalDataReg : SwEvalDataBase
{
    public string? DisplayName { get; set; }
    public string? Publisher { get; set; }
    public string? DisplayVersion { get; set; }
    public string? Path { get; set; }
    public int? Language { get; set; }
    public int? VersionMajor { get; set; }
    public int? VersionMinor { get; set; }
    public string? Comments { get; set; }
}
