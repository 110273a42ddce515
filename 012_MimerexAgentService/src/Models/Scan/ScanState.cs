/*
 * Shared, mutable state that the file, registry, store-app and prefetch scans fill while building
 * one software scan. Every map and set compares keys case-insensitively, so "C:\App" and "c:\app"
 * count as the same entry.
 */
using System.IO;
using System.Management;

namespace Mimerex.AgentService.Models.Scan;

public class ScanState
{
    public Dictionary<string, string> EnvironmentFolderMap { get; } = new(StringComparer.OrdinalIgnoreCase);

    public Dictionary<string, Folder> FolderMap { get; } = new(StringComparer.OrdinalIgnoreCase);

    public HashSet<string> ProcessedFilePaths { get; } = new(StringComparer.OrdinalIgnoreCase);

    public Dictionary<string, DriveInfo> LocalLogicalDiskMap { get; } = new(StringComparer.OrdinalIgnoreCase);

    public List<RegistryValue> RegistryValues { get; } = [];

    public List<StoreApp> StoreAppList { get; } = [];

    public bool SwFull;
}
