/*
 * Builds, once per process, a single CSS stylesheet string of custom properties for the
 * application's color themes. Three schema instances supply palette values, which are interpolated
 * into a base html rule and into rules for the default-theme, blue-theme, red-theme and dark-theme
 * classes. Surface colors come from CustomSassImport. A helper formats a color as red, green and
 * blue components for the __rgb variables, and the finished text is exposed through Css.
 */
using Mimerex.WebApp.Infrastructure.Sass;
using System.Drawing;

namespace Mimerex.WebApp.Infrastructure.Color
{
    /// <summary>
    /// Has only static members and keeps no per-instance state.
    /// </summary>
    public class ColorSchemas
    {
        /// <summary>
        /// Static readonly fields are initialized in the order they are written, so these three
        /// must stay above Css. Its initializer calls GetCss, which reads them, and if Css came
        /// first GetCss would see null and throw during type initialization.
        /// </summary>
        private static readonly DefaultColorSchema Default = new DefaultColorSchema();
        private static readonly RedColorSchema Red = new RedColorSchema();
        private static readonly DarkColorSchema Dark = new DarkColorSchema();

        /// <summary>
        /// Computed when the class is first used and then held for the rest of the process, so
        /// later palette changes do not show up in this string until the process restarts.
        /// </summary>
        public static readonly string Css = GetCss();

        /// <summary>
        /// Drops the alpha channel and writes decimal components joined by commas with no spaces.
        /// For example, a color parsed from "#FF8000" has R 255, G 128 and B 0 and gives
        /// "255,128,0", the form stored in the __rgb variables below.
        /// </summary>
        public static string ToRGBComponentsString(System.Drawing.Color c)
        {
            return $"{c.R},{c.G},{c.B}";
        }

        private static string GetCss()
        {
            // A verbatim interpolated string, in which doubled braces become the literal braces of
            // each CSS rule and single braces insert values. The plain html rule sets shared
            // defaults, and a theme class on the html element makes a more specific selector whose
            // declarations override them. For example, default-theme replaces --main-bar-color
            // with #F0F0F0, while blue-theme uses the same Default primary palette but keeps the
            // base var(--primary-color). The primary palette is declared only in the theme rules,
            // and dark-theme also replaces the secondary palette, surface and background.
            var themesCss = $@"
html {{
    --secondary-color-dark-3: {Default.SecondaryAccentColorDark3};
    --secondary-color-dark-2: {Default.SecondaryAccentColorDark2};
    --secondary-color-dark-1: {Default.SecondaryAccentColorDark1};
    --secondary-color: {Default.SecondaryAccentColor};
    --secondary-color-light-1: {Default.SecondaryAccentColorLight1};
    --secondary-color-light-2: {Default.SecondaryAccentColorLight2};
    --secondary-color-light-3: {Default.SecondaryAccentColorLight3};
    --surface-color__rgb: {ToRGBComponentsString(ColorTranslator.FromHtml(CustomSassImport.MimerexSystemLightModeSurfaceColor))};

    --main-bar-color: var(--primary-color);
    --main-bar__focus: var(--primary-color-dark-2);
    --main-bar__search__background-color: var(--colorNeutralBackground2);
    --navigation-bar-color: #F0F0F0;

    --background-color: {Default.SecondaryAccentColorLight3};
    --surface-color: {CustomSassImport.MimerexSystemLightModeSurfaceColor};
}}

html.default-theme {{
    --primary-color-dark-3: {Default.PrimaryAccentColorDark3};
    --primary-color-dark-2: {Default.PrimaryAccentColorDark2};
    --primary-color-dark-1: {Default.PrimaryAccentColorDark1};
    --primary-color: {Default.PrimaryAccentColor};
    --primary-color-light-1: {Default.PrimaryAccentColorLight1};
    --primary-color-light-2: {Default.PrimaryAccentColorLight2};
    --primary-color-light-3: {Default.PrimaryAccentColorLight3};

    --primary-color__rgb: {ToRGBComponentsString(ColorTranslator.FromHtml(Default.PrimaryAccentColor))};

    --main-bar-color: #F0F0F0;
    --main-bar__focus: #F0F0F0;
}}

html.blue-theme {{
    --primary-color-dark-3: {Default.PrimaryAccentColorDark3};
    --primary-color-dark-2: {Default.PrimaryAccentColorDark2};
    --primary-color-dark-1: {Default.PrimaryAccentColorDark1};
    --primary-color: {Default.PrimaryAccentColor};
    --primary-color-light-1: {Default.PrimaryAccentColorLight1};
    --primary-color-light-2: {Default.PrimaryAccentColorLight2};
    --primary-color-light-3: {Default.PrimaryAccentColorLight3};

    --primary-color__rgb: {ToRGBComponentsString(ColorTranslator.FromHtml(Default.PrimaryAccentColor))};
}}

html.red-theme {{
    --primary-color-dark-3: {Red.PrimaryAccentColorDark3};
    --primary-color-dark-2: {Red.PrimaryAccentColorDark2};
    --primary-color-dark-1: {Red.PrimaryAccentColorDark1};
    --primary-color: {Red.PrimaryAccentColor};
    --primary-color-light-1: {Red.PrimaryAccentColorLight1};
    --primary-color-light-2: {Red.PrimaryAccentColorLight2};
    --primary-color-light-3: {Red.PrimaryAccentColorLight3};

    --primary-color__rgb: {ToRGBComponentsString(ColorTranslator.FromHtml(Red.PrimaryAccentColor))};
}}

html.dark-theme {{
    --ms-fluent__primary: #479ef5;
    --ms-fluent__primary-hover: #62abf5;

    --primary-color-dark-3: {Dark.PrimaryAccentColorDark3};
    --primary-color-dark-2: {Dark.PrimaryAccentColorDark2};
    --primary-color-dark-1: {Dark.PrimaryAccentColorDark1};
    --primary-color: {Dark.PrimaryAccentColor};
    --primary-color-light-1: {Dark.PrimaryAccentColorLight1};
    --primary-color-light-2: {Dark.PrimaryAccentColorLight2};
    --primary-color-light-3: {Dark.PrimaryAccentColorLight3};
    --primary-color__rgb: {ToRGBComponentsString(ColorTranslator.FromHtml(Dark.PrimaryAccentColor))};
    --secondary-color-dark-3: {Dark.SecondaryAccentColorDark3};
    --secondary-color-dark-2: {Dark.SecondaryAccentColorDark2};
    --secondary-color-dark-1: {Dark.SecondaryAccentColorDark1};
    --secondary-color: {Dark.SecondaryAccentColor};
    --secondary-color-light-1: {Dark.SecondaryAccentColorLight1};
    --secondary-color-light-2: {Dark.SecondaryAccentColorLight2};
    --secondary-color-light-3: {Dark.SecondaryAccentColorLight3};
    --main-bar__focus: {Dark.PrimaryAccentColor};
    --main-bar__search__background-color: {Dark.PrimaryAccentColorLight3};
    --surface-color__rgb: {ToRGBComponentsString(ColorTranslator.FromHtml(CustomSassImport.MimerexSystemDarkModeSurfaceColor))};
    --admin-navigation-background: {Dark.PrimaryAccentColor};
    --admin-navigation-submenu-background: {Dark.SecondaryAccentColorLight3};
    --admin-detail-section-title: {Dark.SecondaryAccentColor};
    --shimmer-color: {Dark.PrimaryAccentColorLight1};
    --shimmer-secondary-color: {Dark.SecondaryAccentColorLight2};
    --form-element-border: {Dark.PrimaryAccentColorLight1};
    --suggestionbox-selection: {Dark.PrimaryAccentColorLight1};
    --suggestionbox-arrow: {Dark.SecondaryAccentColorDark1};
    --primary-button-color: var(--ms-fluent__primary);
    --primary-button-color__hover: var(--ms-fluent__primary-hover);
    --separator-color: {Dark.PrimaryAccentColorLight1};
    --border-color: {Dark.PrimaryAccentColorLight1};
    --element-hover: {Dark.PrimaryAccentColorLight1};
    --element-selected: {Dark.PrimaryAccentColorLight2};
    --small-icon-button-color: {Dark.SecondaryAccentColorDark1};
    --table-header-text-color: {Dark.SecondaryAccentColorDark1};
    --minor-element-color: {Dark.SecondaryAccentColorDark1};
    --tree-line-color: {Dark.PrimaryAccentColorLight2};
    --disabled-gray-color: {Dark.SecondaryAccentColor};
    --color-scheme: dark;
    --text-color: #eaeaea;
    --link-color: var(--ms-fluent__primary);
    --link-color__hover: var(--ms-fluent__primary-hover);
    --layout-border-color: {Dark.SecondaryAccentColorLight2};
    --form-element-border__focused: #858585;
    --primary-color__reversed-for-dark: #fefefe;
    --primary-color__blue-for-dark: var(--ms-fluent__primary);
    --shadow-color: #0000004d;
    --cell-red: rgb(216 99 68 / 50%);
    --navigation-bar-color: #0A0A0A;
    --ms-shadow: 0 0 2px rgba(0, 0, 0, 0.12), 0 2px 4px rgba(0, 0, 0, 0.14);
    --mention-background-color: {Dark.SecondaryAccentColorDark3};

    --background-color: {Dark.SecondaryAccentColorLight3};
    --surface-color: {Dark.PrimaryAccentColorLight3};
}}
";
            // Returned as built, including the line break right after the opening quote, with no
            // trimming or minification.
            return themesCss;
        }
    }
}
