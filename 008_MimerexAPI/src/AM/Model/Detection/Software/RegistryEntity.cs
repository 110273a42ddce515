/*
 * Holds one scanned registry key's values and turns them into stored rows. Values arrive through
 * SetValue. The CsvSignature getter builds the signature from them and also sets Hash, the only
 * state shared between the members. IsHashEqual and StoreRegUninstall both depend on that Hash, so
 * the signature must be read after the last SetValue. StoreRegUninstall returns the new row id,
 * which StoreDetRegUninstall then links to the scan.
 */
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Model.Detection.Software;

/// <summary>
/// One scanned registry key (an uninstall entry, or the local machine's NT CurrentVersion key)
/// with its values by lower-cased name. Its signature is the one the repository builds for
/// stored entries (GetRegUninstallEntitiesByHashes): path, display name, display version,
/// publisher, language, major and minor version and comments, texts quoted, lower-cased; the hash
/// is the SHA-1 of its UTF-16 bytes.
/// </summary>
public class RegistryEntity
{
    public const string NtCurrentVersionPath = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

    /// <summary>
    /// Case-insensitive, so "DisplayName" and "displayname" share one entry, and a later value of
    /// the same name replaces the earlier one.
    /// </summary>
    private readonly Dictionary<string, string> values = new(StringComparer.OrdinalIgnoreCase);

    public string Path { get; }
    public DetectionRegValue.KeyType Type { get; }
    public byte[] Hash { get; private set; } = new byte[20];

    public RegistryEntity(string path, DetectionRegValue.KeyType type)
    {
        // A null path becomes empty, so the TrimEnd and CsvFormat calls below need no null checks.
        Path = path ?? string.Empty;
        Type = type;
    }

    public bool ContainsAnyValue => values.Count > 0;

    /// <summary>
    /// The trailing backslash is trimmed, so a path written as "...\CurrentVersion\" still matches.
    /// </summary>
    public bool IsLocalMachineTypeAndNtCurrentVerPath =>
        Type == DetectionRegValue.KeyType.LocalMachine && string.Equals(Path.TrimEnd('\\'), NtCurrentVersionPath, StringComparison.OrdinalIgnoreCase);

    public bool IsUninstallTypeOrLocalMachineTypeAndNtCurrentVerPath =>
        Type == DetectionRegValue.KeyType.Uninstall || IsLocalMachineTypeAndNtCurrentVerPath;

    public void SetValue(string name, string value)
    {
        // Null names are dropped because a Dictionary key cannot be null.
        if (name != null)
            values[name] = value;
    }

    public string GetValue(string name) => values.TryGetValue(name, out var value) ? value : null;

    /// <summary>
    /// A missing or non-numeric value gives null, which the signature's interpolation writes as an
    /// empty field.
    /// </summary>
    private int? GetInt(string name) => int.TryParse(GetValue(name), out var value) ? value : null;

    /// <summary>Reading it also recomputes Hash.</summary>
    public string CsvSignature
    {
        get
        {
            // Example: path "A" with only displayname "Foo" set gives "a";"foo" followed by seven
            // semicolons. Each of the five missing fields adds just its ";" separator.
            var signature = (CsvFormat(Path) + CsvFormat(GetValue("displayname")) + CsvFormat(GetValue("displayversion")) + CsvFormat(GetValue("publisher"))
                + $"{GetInt("language")};{GetInt("versionmajor")};{GetInt("versionminor")};" + CsvFormat(GetValue("comments"))).ToLower();
            Hash = System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.Unicode.GetBytes(signature));
            return signature;
        }
    }

    private static string CsvFormat(string value)
    {
        // Null and empty both give a bare ";". Inner quotes are doubled, so He said "hi" becomes
        // "He said ""hi""";.
        return string.IsNullOrEmpty(value) ? ";" : $"\"{value.Replace("\"", "\"\"")}\";";
    }

    public bool IsHashEqual(byte[] hash)
    {
        // Compares against Hash as last computed by CsvSignature, so it is only meaningful after
        // that getter has run on the current values.
        return hash != null && Hash.AsSpan().SequenceEqual(hash);
    }

    /// <summary>
    /// Visual Studio installs many system-component entries of its own; they are not stored.
    /// </summary>
    public bool IsVisualStudioSystemComponentRegistry()
    {
        // Only the exact text "1" counts as a system component.
        return GetValue("systemcomponent") == "1"
            && (GetValue("displayname") ?? string.Empty).Contains("Visual Studio", StringComparison.OrdinalIgnoreCase);
    }

    public long StoreRegUninstall(IDetectionRepository detectionRepository)
    {
        // Reading the signature recomputes Hash, so the inserted row carries the hash of the
        // values as they are now.
        _ = CsvSignature;
        return detectionRepository.InsertRegUninstall(new tblRegUninstall
        {
            txtPath = Path,
            txtDisplayName = GetValue("displayname"),
            txtDisplayVersion = GetValue("displayversion"),
            txtPublisher = GetValue("publisher"),
            intLanguage = GetInt("language"),
            intVersionMajor = GetInt("versionmajor"),
            intVersionMinor = GetInt("versionminor"),
            txtComments = GetValue("comments"),
            intVersion = GetInt("version"),
            txtContact = GetValue("contact"),
            txtHelpLink = GetValue("helplink"),
            txtHelpTelephone = GetValue("helptelephone"),
            txtSize = GetValue("size"),
            txtURLInfoAbout = GetValue("urlinfoabout"),
            txtURLUpdateInfo = GetValue("urlupdateinfo"),
            intSystemComponent = GetInt("systemcomponent"),
            intWindowsInstaller = GetInt("windowsinstaller"),
            lintRootRegKeyId = (int)Type,
            Hash = Hash,
        });
    }

    public void StoreDetRegUninstall(long regUninstallId, int detectId, IDetectionRepository detectionRepository)
    {
        // The installation details go into a row of the scan, linked by regUninstallId (narrowed
        // to int). Each flag is true only when its value is exactly "1".
        detectionRepository.InsertDetRegUninstall(new DetRegUninstall
        {
            DetectId = detectId,
            RegUninstallId = (int)regUninstallId,
            InstallDate = GetValue("installdate"),
            ProductID = GetValue("productid"),
            InstallLocation = GetValue("installlocation"),
            InstallSource = GetValue("installsource"),
            ModifyPath = GetValue("modifypath"),
            EstimatedSize = GetInt("estimatedsize"),
            NoRepair = GetValue("norepair") == "1",
            NoModify = GetValue("nomodify") == "1",
            NoRemove = GetValue("noremove") == "1",
            Readme = GetValue("readme"),
            UninstallString = GetValue("uninstallstring"),
            ALC_ProductPath = GetValue("alc_productpath"),
        });
    }
}
