/*
 * Holds one file's size, attributes, path parts, timestamps, run data and version-resource values.
 * All properties are init-only, so a row is filled in one object initializer and cannot be changed
 * afterwards.
 */
using System;

namespace Mimerex.API.AM.Model.SwLibrary
{
    public class SwFileRow
    {
        public long Size { get; init; }
        public int Attributes { get; init; }
        /// <summary>
        /// These path strings default to "" and are never null when unset. The version fields below
        /// are nullable and stay null when no value is given.
        /// </summary>
        public string FolderPath { get; init; } = "";
        public string FileName { get; init; } = "";
        public string Extension { get; init; } = "";
        public DateTime Created { get; init; }
        public DateTime Modified { get; init; }
        public DateTime Accessed { get; init; }
        /// <summary>
        /// LastRun and RunCount are nullable, so a null run count can be told apart from a count of
        /// zero.
        /// </summary>
        public DateTime? LastRun { get; init; }
        public int? RunCount { get; init; }
        public string? Comments { get; init; }
        public string? CompanyName { get; init; }
        public string? FileDescription { get; init; }
        public string? FileVersion { get; init; }
        public string? InternalName { get; init; }
        public string? LegalCopyright { get; init; }
        public string? LegalTrademarks { get; init; }
        public string? OriginalFilename { get; init; }
        public string? PrivateBuild { get; init; }
        public string? ProductName { get; init; }
        public string? ProductVersion { get; init; }
        public string? SpecialBuild { get; init; }
        public int? Language { get; init; }
        public int? FileVersionMajor { get; init; }
        public int? FileVersionMinor { get; init; }
        public int? ProductVersionMajor { get; init; }
        public int? ProductVersionMinor { get; init; }
    }
}
