/*
 * Version-resource data captured for a scanned file: descriptive strings such as company and
 * product names, a language code, and major and minor numbers for both the file version and the
 * product version.
 */
namespace Mimerex.AgentService.Models.Scan;

public class FileVersionInfoModel
{
    public string Comments { get; set; }

    public string CompanyName { get; set; }

    public string FileDescription { get; set; }

    public string FileVersion { get; set; }

    public string InternalName { get; set; }

    public string LegalCopyright { get; set; }

    public string LegalTrademarks { get; set; }

    public string OriginalFilename { get; set; }

    public string PrivateBuild { get; set; }

    public string ProductName { get; set; }

    public string ProductVersion { get; set; }

    public string SpecialBuild { get; set; }

    public int Language { get; set; }

    public uint FileVersionMajor { get; set; }

    public uint FileVersionMinor { get; set; }

    public uint ProductVersionMajor { get; set; }

    public uint ProductVersionMinor { get; set; }
}
