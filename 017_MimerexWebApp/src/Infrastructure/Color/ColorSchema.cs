namespace Mimerex.WebApp.Infrastructure.Color;

/// <summary>
/// An abstract class for schema, that combines all theme-related CSS properties. One instance defines one theme in Mimerex.
/// </summary>
public abstract class ColorSchema
{
    /// <summary>
    /// Every CSS property should be prefixed with the same value, in order to distinguish between two instances of the class.
    /// </summary>
    public abstract string SchemaPrefix { get; }

    /// <summary>
    /// These defaults are shared by every schema, and subclasses override only what differs.
    /// DefaultColorSchema and BlueColorSchema override no colour, so they differ only by
    /// SchemaPrefix. In the base scale Dark3 is darkest and Light3 lightest around the plain accent
    /// colour.
    /// </summary>
    public virtual string PrimaryAccentColorDark3 { get; } = "#083C6A";
    public virtual string PrimaryAccentColorDark2 { get; } = "#0B528F";
    public virtual string PrimaryAccentColorDark1 { get; } = "#0E61AA";
    public virtual string PrimaryAccentColor { get; } = "#0F6CBD";
    public virtual string PrimaryAccentColorLight1 { get; } = "#AACDEB";
    public virtual string PrimaryAccentColorLight2 { get; } = "#D0E4F4";
    public virtual string PrimaryAccentColorLight3 { get; } = "#F3F8FC";

    public virtual string SecondaryAccentColorDark3 { get; } = "#242424";
    public virtual string SecondaryAccentColorDark2 { get; } = "#424242";
    public virtual string SecondaryAccentColorDark1 { get; } = "#616161";
    public virtual string SecondaryAccentColor { get; } = "#707070";
    public virtual string SecondaryAccentColorLight1 { get; } = "#bdbdbd";
    public virtual string SecondaryAccentColorLight2 { get; } = "#ebebeb";
    public virtual string SecondaryAccentColorLight3 { get; } = "#f5f5f5";

    /// <summary>
    /// No schema shown overrides these, so the status colours are the same in every theme.
    /// </summary>
    public virtual string GreenAccentColor { get; } = "#6bb700";
    public virtual string RedAccentColor { get; } = "#c50f1f";
    public virtual string YellowAccentColorLight { get; } = "#fcf7b6";
    public virtual string YellowAccentColorDark { get; } = "#ffaa44";
}

/// <summary>
/// The default color scheme for Mimerex. Light background, blue primary accent color, gray secondary accent color.
/// </summary>
public class DefaultColorSchema : ColorSchema
{
    /// <summary>
    /// Provides a prefix for every CSS property.
    /// </summary>
    public override string SchemaPrefix => "MimerexSystem";
}

/// <summary>
/// Alternative color scheme, mainly used for <c>Integrations</c>. Light background, blue primary accent color, gray secondary accent color.
/// </summary>
public class BlueColorSchema : ColorSchema
{
    /// <summary>
    /// Provides a prefix for every CSS property.
    /// </summary>
    public override string SchemaPrefix => "BlueTheme";
}

/// <summary>
/// A color scheme with red primary accent color.
/// </summary>
public class RedColorSchema : ColorSchema
{
    /// <summary>
    /// Provides a prefix for every CSS property.
    /// </summary>
    public override string SchemaPrefix => "RedTheme";

    /// <summary>
    /// Only the primary scale is replaced. The secondary grays and status colours stay as
    /// inherited.
    /// </summary>
    public override string PrimaryAccentColorDark3 { get; } = "#3f1011";
    public override string PrimaryAccentColorDark2 { get; } = "#751d1f";
    public override string PrimaryAccentColorDark1 { get; } = "#aa2a2d";
    public override string PrimaryAccentColor { get; } = "#bc2f32";
    public override string PrimaryAccentColorLight1 { get; } = "#e37d80";
    public override string PrimaryAccentColorLight2 { get; } = "#f1bbbc";
    public override string PrimaryAccentColorLight3 { get; } = "#fdf6f6";
}

/// <summary>
/// A color scheme with prominent dark colors.
/// </summary>
public class DarkColorSchema : ColorSchema
{
    /// <summary>
    /// Provides a prefix for every CSS property.
    /// </summary>
    public override string SchemaPrefix => "DarkTheme";

    /// <summary>
    /// Here the names keep their roles rather than lightness order. PrimaryAccentColor shares
    /// #0A0A0A with Dark3, and Light3 is darker than Light1 and Light2.
    /// </summary>
    public override string PrimaryAccentColorDark3 { get; } = "#0A0A0A";
    public override string PrimaryAccentColorDark2 { get; } = "#141414";
    public override string PrimaryAccentColorDark1 { get; } = "#2e2e2e";
    public override string PrimaryAccentColor { get; } = "#0A0A0A";
    public override string PrimaryAccentColorLight1 { get; } = "#4b4b4b";
    public override string PrimaryAccentColorLight2 { get; } = "#676767";
    public override string PrimaryAccentColorLight3 { get; } = "#292929";

    /// <summary>
    /// The secondary scale is reversed against the base class: the "Dark" entries run from white
    /// down, and the "Light" entries are the darkest grays.
    /// </summary>
    public override string SecondaryAccentColorDark3 { get; } = "#ffffff";
    public override string SecondaryAccentColorDark2 { get; } = "#d6d6d6";
    public override string SecondaryAccentColorDark1 { get; } = "#adadad";
    public override string SecondaryAccentColor { get; } = "#999999";
    public override string SecondaryAccentColorLight1 { get; } = "#5c5c5c";
    public override string SecondaryAccentColorLight2 { get; } = "#383838";
    public override string SecondaryAccentColorLight3 { get; } = "#141414";
}
