/*
 * Lowercase enums for button appearance, type and size; the ButtonType names match the HTML button
 * type values.
 */
using Microsoft.AspNetCore.Razor.TagHelpers;

namespace Mimerex.WebApp.TagHelpers;

public enum ButtonAppearance
{
    primary,
    outline,
    subtle,
    transparent
}
public enum ButtonType
{
    button,
    submit,
    reset
}

public enum ButtonSize
{
    small,
    medium,
    large
}
