namespace Mimerex.API.AM.Model.Detection.Software;

/// <summary>
/// The version strings of a file in one language (a string table of its version resource).
/// </summary>
public class FileStringInfo
{
    public enum StringType
    {
        Comments,
        CompanyName,
        FileDescription,
        FileVersion,
        InternalName,
        LegalCopyright,
        LegalTrademarks,
        OriginalFilename,
        PrivateBuild,
        ProductName,
        ProductVersion,
        SpecialBuild
    }

    private readonly Dictionary<StringType, string> strings = [];

    public uint Codepage { get; set; }

    public string GetString(StringType type)
    {
        return strings.TryGetValue(type, out var value) ? value : null;
    }

    /// <summary>The string cut to the 255 characters its column holds.</summary>
    public string GetString255(StringType type)
    {
        var value = GetString(type);
        return value != null && value.Length > 255 ? value.Substring(0, 255) : value;
    }

    public void SetString(StringType type, string value)
    {
        strings[type] = value;
    }
}
