/*
 * Formats a version as the localized Version label, then major.minor with a patch part taken from
 * build / 1000, then "(build major.minor.build)". For example, 3.2.45 shows "3.2", 3.2.1500 shows
 * "3.2 Patch" and 3.2.2500 shows "3.2 Patch 2".
 */
using System;

namespace Mimerex.WebApp.Infrastructure
{
    public static class VersionExtensions
    {
        public static string ToDisplayString(this Version version)
        {
            var build = version.Build;
            var shortBuild = $"{version.Major}.{version.Minor}.{build}";
            string releasenote = (build / 1000) switch
            {
                0 => $"{version.Major}.{version.Minor}",
                1 => $"{version.Major}.{version.Minor} Patch",
                _ => $"{version.Major}.{version.Minor} Patch {build / 1000}",
            };
            return $"{Resources.Localization.Version} {releasenote} (build {shortBuild})";
        }

    }
}
