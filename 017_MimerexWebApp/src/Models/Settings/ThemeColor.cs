/*
 * Builds the list of colour themes a settings page offers and works out which theme the current
 * user actually sees. The ThemeColor constructor reads the stored custom theme once. It either
 * adds that theme to the built-in choices or, in edit mode, exposes it as the item to edit.
 * GetSelectedTheme combines the user's saved choice, two database properties and whether a custom
 * theme is stored, and GetClass turns that result into a CSS class name. ExportItem and
 * ExternalServiceSettings are plain data holders kept alongside.
 */
using Mimerex.API.Common;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Color;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common;
using System;
using System.Collections.Generic;

namespace Mimerex.WebApp.Models.Settings
{
    public class ThemeColor
    {
        public List<ThemeColorItem> ColorThemes { get; set; }
        public CustomThemeEditItem CustomThemeEdit { get; set; }
        /// <summary>
        /// The numeric values are stored as ThemeColorItem.Id and read back from the user setting,
        /// so they must stay stable; Unset (-1) marks a user with no saved choice.
        /// </summary>
        public enum ThemeId
        {
            Unset = -1,
            Custom = 0,
            Default = 1,
            Red = 2,
            Dark = 3,
            Blue = 4
        }
        public ThemeColor(Boolean edit)
        {
            var customThemeService = new CustomThemeService();

            // The service may return null; an empty item keeps the PrimaryColor check below from
            // failing and gives edit mode a blank theme to fill.
            var customTheme = customThemeService.Get() ?? new CustomThemeEditItem();

            var freeThemes = new List<ThemeColorItem>
            {
                new ThemeColorItem
                {
                    Id = (Int32)ThemeId.Default,
                    Name = "Default",
                    Title = Localization.Default
                },
                new ThemeColorItem
                {
                    Id = (Int32)ThemeId.Blue,
                    Name = "Blue",
                    Title = Localization.Blue
                },
                new ThemeColorItem
                {
                    Id = (Int32)ThemeId.Red,
                    Name = "Red",
                    Title = Localization.Red
                },
                new ThemeColorItem
                {
                    Id = (Int32)ThemeId.Dark,
                    Name = "Dark",
                    Title = Localization.Dark
                }
            };

            // A custom theme is offered for picking only if it has a primary colour, and never in
            // edit mode, where ColorThemes holds just the four built-in themes.
            if (!String.IsNullOrEmpty(customTheme.PrimaryColor) && !edit)
            {
                freeThemes.Add(new ThemeColorItem
                {
                    Id = (Int32)ThemeId.Custom,
                    Name = Localization.Custom,
                    PrimaryColor = customTheme.PrimaryColor
                });
            }

            ColorThemes = freeThemes;

            if (edit)
            {
                // Id and Name are forced even on a freshly created blank item, so a new custom
                // theme is saved under the Custom id.
                customTheme.Id = (Int32)ThemeId.Custom;
                customTheme.Name = "Custom";
                CustomThemeEdit = customTheme;
            }
        }

        public static ThemeId GetSelectedTheme()
        {
            var selectedTheme = (ThemeId)CurrentUserSettings.ThemeColor.Value;
            var customExists = CustomThemeExists();
            // Falls back when there is no saved choice, when Custom is chosen but none is stored,
            // or when theme changes are disabled; in the last case the configured default
            // overrides any user choice, e.g. saved Red with WebApp_AllowThemeChange false and
            // WebApp_DefaultThemeId 4 yields Blue.
            if(selectedTheme == ThemeId.Unset || (selectedTheme == ThemeId.Custom && !customExists) || !DbProperty.WebApp_AllowThemeChange)
            {
                // A configured default of 0 (Custom) with no custom theme stored becomes Default;
                // any other configured value is cast as is, and GetClass maps values outside the
                // named themes to default-theme.
                if(DbProperty.WebApp_DefaultThemeId == 0 && !customExists)
                    selectedTheme = ThemeId.Default;
                else
                    selectedTheme = (ThemeId)DbProperty.WebApp_DefaultThemeId;
            }
            return selectedTheme;
        }
        /// <summary>
        /// Only checks that the service returned an object; unlike the constructor's list, an empty
        /// PrimaryColor still counts as existing.
        /// </summary>
        public static Boolean CustomThemeExists()
        {
            var customThemeService = new CustomThemeService();
            var customTheme = customThemeService.Get();
            return customTheme != null;
        }

        /// <summary>
        /// Each call goes through GetSelectedTheme and so queries the custom theme service again;
        /// Default, Unset and unknown ids all fall to the default branch.
        /// </summary>
        public static String GetClass()
        {
            var theme = GetSelectedTheme();

            switch (theme)
            {
                case ThemeId.Custom:
                    return "custom-theme";
                case ThemeId.Red:
                    return "red-theme";
                case ThemeId.Blue:
                    return "blue-theme";
                case ThemeId.Dark:
                    return "dark-theme";
                default:
                    return "default-theme";
            }
        }
    }

    public class ThemeColorItem
    {
        public int Id { get; set; }
        public String Name { get; set; }
        public String PrimaryColor { get; set; }
        public String Title { get; set; }
    }

    /// <summary>
    /// Adds three darker and three lighter shades to the primary colour of the base item.
    /// </summary>
    public class CustomThemeEditItem : ThemeColorItem
    {
        public String DarkColor1 { get; set; }
        public String DarkColor2 { get; set; }
        public String DarkColor3 { get; set; }
        public String LightColor1 { get; set; }
        public String LightColor2 { get; set; }
        public String LightColor3 { get; set; }

        /// <summary>
        /// Copies the accent palette of DefaultColorSchema; Id, Name and Title are left at their
        /// defaults.
        /// </summary>
        public static CustomThemeEditItem LoadDefault()
        {
            var customThemeEdit = new CustomThemeEditItem();
            var defaultColorSchema = new DefaultColorSchema();
            customThemeEdit.DarkColor1 = defaultColorSchema.PrimaryAccentColorDark1;
            customThemeEdit.DarkColor2 = defaultColorSchema.PrimaryAccentColorDark2;
            customThemeEdit.DarkColor3 = defaultColorSchema.PrimaryAccentColorDark3;
            customThemeEdit.PrimaryColor = defaultColorSchema.PrimaryAccentColor;
            customThemeEdit.LightColor1 = defaultColorSchema.PrimaryAccentColorLight1;
            customThemeEdit.LightColor2 = defaultColorSchema.PrimaryAccentColorLight2;
            customThemeEdit.LightColor3 = defaultColorSchema.PrimaryAccentColorLight3;
            return customThemeEdit;
        }
    }

    public class ExportItem
    {
        public String TableColumn { get; set; }
        public String KeyColumn { get; set; }
        public String Condition { get; set; }
        public String AliasTableColumn { get; set; }

        public ExportItem(String tableColumn, String keyColumn, String condition = null, String aliasTableColumn = null)
        {
            TableColumn = tableColumn;
            KeyColumn = keyColumn;
            Condition = condition;
            // A null alias falls back to the table column, so AliasTableColumn is non-null
            // whenever tableColumn is.
            AliasTableColumn = aliasTableColumn ?? tableColumn;
        }
    }

    public class ExternalServiceSettings
    {
        public const string KeyUnchangedSentinel = "{*********}";
        public bool IsEnabled { get; set; }
        public bool HasDefault { get; set; }
        public bool CustomSelected { get; set; }
    }
}
