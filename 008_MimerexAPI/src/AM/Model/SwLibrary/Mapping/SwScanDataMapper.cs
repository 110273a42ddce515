/*
 * Maps flat rows from a software scan into the DTOs returned for it, using static functions with
 * no shared state. File rows are grouped by folder path into folder DTOs, and each file carries
 * version info only when some version field is set. A registry row, and each group of extra
 * registry values, becomes a type, path and optional values map, with an empty map sent as null.
 * An OS version row becomes an OSVERSIONINFOEX-shaped record.
 */
using Mimerex.API.AM.Model.SwLibrary;

namespace Mimerex.API.AM.Model.SwLibrary.Mapping;

public static class SwScanDataMapper
{
    // ─────────────────────────────────────────────────────────────────────────
    // FILES
    // ─────────────────────────────────────────────────────────────────────────

    public static SwFolderDto[] MapToFoldersDto(IEnumerable<SwFileRow> rows) =>
        rows
            .GroupBy(r => r.FolderPath)
            .Select(g => new SwFolderDto(
                Path: g.Key,
                Files: g.Select(MapToFileDto).ToArray()
            ))
            .ToArray();

    /// <summary>
    /// Name and extension are joined with a dot and trailing dots trimmed, so "setup" with an empty
    /// extension gives "setup". A run count of zero turns both LastRun and RunCount into null.
    /// </summary>
    private static SwFileDto MapToFileDto(SwFileRow r) => new(
        Filename: $"{r.FileName}.{r.Extension}".TrimEnd('.'),
        Size: r.Size,
        Attributes: r.Attributes,
        Created: r.Created,
        Modified: r.Modified,
        Accessed: r.Accessed,
        LastRun: r.RunCount == 0 ? null : r.LastRun,
        RunCount: r.RunCount == 0 ? null : r.RunCount,
        FileVerInfo: MapToFileVerInfoDto(r)
    );

    /// <summary>
    /// Returns null when all seventeen version fields are null, so such a file carries no version
    /// object; an empty string counts as set.
    /// </summary>
    private static SwFileVerInfoDto? MapToFileVerInfoDto(SwFileRow r)
    {
        var hasAny = r.Comments is not null
            || r.CompanyName is not null
            || r.FileDescription is not null
            || r.FileVersion is not null
            || r.InternalName is not null
            || r.LegalCopyright is not null
            || r.LegalTrademarks is not null
            || r.OriginalFilename is not null
            || r.PrivateBuild is not null
            || r.ProductName is not null
            || r.ProductVersion is not null
            || r.SpecialBuild is not null
            || r.Language is not null
            || r.FileVersionMajor is not null
            || r.FileVersionMinor is not null
            || r.ProductVersionMajor is not null
            || r.ProductVersionMinor is not null;

        if (!hasAny) return null;

        return new SwFileVerInfoDto(
            Comments: r.Comments,
            CompanyName: r.CompanyName,
            FileDescription: r.FileDescription,
            FileVersion: r.FileVersion,
            InternalName: r.InternalName,
            LegalCopyright: r.LegalCopyright,
            LegalTrademarks: r.LegalTrademarks,
            OriginalFilename: r.OriginalFilename,
            PrivateBuild: r.PrivateBuild,
            ProductName: r.ProductName,
            ProductVersion: r.ProductVersion,
            SpecialBuild: r.SpecialBuild,
            Language: r.Language,
            FileVersionMajor: r.FileVersionMajor,
            FileVersionMinor: r.FileVersionMinor,
            ProductVersionMajor: r.ProductVersionMajor,
            ProductVersionMinor: r.ProductVersionMinor
        );
    }

    /// <summary>
    /// Builds the values map through SwRegistryRow.Add and AddFlag, which decide whether a value is
    /// left out. Keys are compared ordinally, so case matters. Some keys differ from the row's
    /// names, such as uninstallString for UninstallCommand and aLC_ProductPath for ProductPath.
    /// </summary>
    public static SwRegistryEntryDto ToDto(this SwRegistryRow r)
    {
        var fields = new Dictionary<string, object?>(StringComparer.Ordinal);
        SwRegistryRow.Add(fields, "displayName", r.DisplayName);
        SwRegistryRow.Add(fields, "displayVersion", r.DisplayVersion);
        SwRegistryRow.Add(fields, "publisher", r.Publisher);
        SwRegistryRow.Add(fields, "installLocation", r.InstallLocation);
        SwRegistryRow.Add(fields, "installSource", r.InstallSource);
        SwRegistryRow.Add(fields, "modifyPath", r.ModifyPath);
        SwRegistryRow.Add(fields, "uninstallString", r.UninstallCommand);
        SwRegistryRow.Add(fields, "aLC_ProductPath", r.ProductPath);
        SwRegistryRow.Add(fields, "comments", r.Comments);
        SwRegistryRow.Add(fields, "contact", r.Contact);
        SwRegistryRow.Add(fields, "helpLink", r.HelpLink);
        SwRegistryRow.Add(fields, "helpTelephone", r.HelpTelephone);
        SwRegistryRow.Add(fields, "uRLInfoAbout", r.UrlInfoAbout);
        SwRegistryRow.Add(fields, "uRLUpdateInfo", r.UrlUpdateInfo);
        SwRegistryRow.Add(fields, "estimatedSize", r.EstimatedSize);
        SwRegistryRow.Add(fields, "readme", r.Readme);
        SwRegistryRow.Add(fields, "installDate", r.InstallDate);
        SwRegistryRow.Add(fields, "versionMajor", r.VersionMajor);
        SwRegistryRow.Add(fields, "versionMinor", r.VersionMinor);
        SwRegistryRow.Add(fields, "version", r.Version);
        SwRegistryRow.Add(fields, "language", r.Language);
        SwRegistryRow.AddFlag(fields, "systemComponent", r.IsSystemComponent);
        SwRegistryRow.AddFlag(fields, "windowsInstaller", r.IsWindowsInstaller);
        SwRegistryRow.AddFlag(fields, "noRepair", r.NoRepair);
        SwRegistryRow.AddFlag(fields, "noModify", r.NoModify);
        SwRegistryRow.AddFlag(fields, "noRemove", r.NoRemove);

        return new SwRegistryEntryDto(
            Type: r.RootRegKeyId,
            Path: r.RegistryPath,
            Values: fields.Count > 0 ? fields : null
        );
    }

    /// <summary>
    /// Values with a blank path are dropped, and the rest are grouped into one entry per key id and
    /// path. Within a group, entries with a blank key or value are skipped, and a repeated key
    /// keeps the value read last.
    /// </summary>
    public static SwRegistryEntryDto[] MapExtraRegistries(
        IEnumerable<SwRegistryValue> extraValues) =>
        extraValues
            .Where(v => !string.IsNullOrWhiteSpace(v.RegPath))
            .GroupBy(v => (v.RegKeyId, v.RegPath))
            .Select(g =>
            {
                var fields = new Dictionary<string, object?>(StringComparer.Ordinal);
                foreach (var v in g)
                {
                    if (string.IsNullOrWhiteSpace(v.RegKey)) continue;
                    if (v.RegValue is null || string.IsNullOrWhiteSpace(v.RegValue)) continue;
                    fields[v.RegKey] = v.RegValue;
                }

                // A group whose values were all skipped still yields an entry, with Values null.
                return new SwRegistryEntryDto(
                    Type: g.Key.RegKeyId,
                    Path: g.Key.RegPath,
                    Values: fields.Count > 0 ? fields : null);
            })
            .ToArray();

    /// <summary>
    /// Copies the fields one to one under their OSVERSIONINFOEX names; a null CSD version becomes
    /// an empty string.
    /// </summary>
    public static SwOsVersionInfoExDto ToDto(this SwOsVersionInfoRow r) => new(
        DwMajorVersion: r.MajorVersion,
        DwMinorVersion: r.MinorVersion,
        DwBuildNumber: r.BuildNumber,
        DwPlatformId: r.PlatformId,
        SzCSDVersion: r.CSDVersion ?? "",
        WServicePackMajor: r.ServicePackMajor,
        WServicePackMinor: r.ServicePackMinor,
        WSuiteMask: r.SuiteMask,
        WProductType: r.ProductType
    );
}
