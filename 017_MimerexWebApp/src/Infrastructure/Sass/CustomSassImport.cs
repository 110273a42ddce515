/*
 * Holds the accent palette as hex color strings, running from the darkest shade through the base
 * accent to the lightest, plus one surface color for dark mode and one for light mode.
 */
namespace Mimerex.WebApp.Infrastructure.Sass
{
    public class CustomSassImport
    {
        public static readonly string MimerexSystemAccentColorDark3 = "#083C6A";
        public static readonly string MimerexSystemAccentColorDark2 = "#0B528F";
        public static readonly string MimerexSystemAccentColorDark1 = "#0E61AA";
        public static readonly string MimerexSystemAccentColor = "#0F6CBD";
        public static readonly string MimerexSystemAccentColorLight1 = "#AACDEB";
        public static readonly string MimerexSystemAccentColorLight2 = "#D0E4F4";
        public static readonly string MimerexSystemAccentColorLight3 = "#F3F8FC";
        public static readonly string MimerexSystemDarkModeSurfaceColor = "#292929";
        public static readonly string MimerexSystemLightModeSurfaceColor = "#ffffff";
    }
}
