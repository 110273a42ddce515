/*
 * Flat row of nullable registry entry fields, plus static helpers that copy values into a
 * string-keyed object dictionary only when they carry data. Each helper writes through the
 * indexer, so it overwrites an existing key instead of throwing on a duplicate. A skipped value
 * leaves any earlier entry under that key unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Mimerex.API.AM.Model.SwLibrary;

public sealed class SwRegistryRow
{
    public long? RootRegKeyId { get; init; }
    public string? Size { get; init; }
    public string? RegistryPath { get; init; }
    public string? DisplayName { get; init; }
    public string? DisplayVersion { get; init; }
    public string? Publisher { get; init; }
    public string? Readme { get; init; }
    public string? InstallDate { get; init; }
    public string? InstallLocation { get; init; }
    public string? InstallSource { get; init; }
    public string? ModifyPath { get; init; }
    public string? UninstallCommand { get; init; }
    public string? ProductPath { get; init; }
    public bool? NoRepair { get; init; }
    public bool? NoModify { get; init; }
    public bool? NoRemove { get; init; }
    public int? EstimatedSize { get; init; }
    public bool? IsSystemComponent { get; init; }
    public int? VersionMajor { get; init; }
    public int? VersionMinor { get; init; }
    public int? Version { get; init; }
    public int? Language { get; init; }
    public bool? IsWindowsInstaller { get; init; }
    public string? Comments { get; init; }
    public string? Contact { get; init; }
    public string? HelpLink { get; init; }
    public string? HelpTelephone { get; init; }
    public string? UrlInfoAbout { get; init; }
    public string? UrlUpdateInfo { get; init; }
    // helpery
    public static void Add(Dictionary<string, object> dict, string key, string? value)
    {
        // Null, empty and whitespace-only strings are skipped, so "  " adds nothing while " 1.0"
        // is stored untrimmed.
        if (!string.IsNullOrWhiteSpace(value))
            dict[key] = value!;
    }

    public static void Add(Dictionary<string, object> dict, string key, DateTime? value)
    {
        if (value.HasValue)
            dict[key] = value.Value;
    }

    public static void Add(Dictionary<string, object> dict, string key, int? value)
    {
        if (value.HasValue)
            dict[key] = value.Value;
    }

    public static void Add(Dictionary<string, object> dict, string key, long? value)
    {
        if (value.HasValue)
            dict[key] = value.Value;
    }

    /// <summary>
    /// Unlike Add, zero counts as absent here: 0 leaves the key out, while 5 stores 5.
    /// </summary>
    public static void AddIfNotZero(Dictionary<string, object> dict, string key, int? value)
    {
        if (value.HasValue && value.Value != 0)
            dict[key] = value.Value;
    }

    public static void AddFlag(Dictionary<string, object> dict, string key, bool? flag)
    {
        // Booleans are stored as integers: true stores 1, false stores 0, and null adds no key.
        if (flag == true)
            dict[key] = 1;
        else if (flag == false)
            dict[key] = 0;
    }
}
