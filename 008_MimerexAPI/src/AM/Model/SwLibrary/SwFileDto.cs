/*
 * Immutable record holding one file's size, attributes, timestamps, optional run history and
 * version info.
 */
using System;

namespace Mimerex.API.AM.Model.SwLibrary
{
    /// <summary>
    /// LastRun and RunCount are nullable, so a file can carry no run data at all.
    /// </summary>
    public record SwFileDto(
        string          Filename,
        long            Size,
        int             Attributes,
        DateTime        Created,
        DateTime        Modified,
        DateTime        Accessed,
        DateTime?       LastRun,
        int?            RunCount,
        SwFileVerInfoDto FileVerInfo);
}
