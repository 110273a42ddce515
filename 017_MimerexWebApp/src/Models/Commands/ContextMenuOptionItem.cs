/*
 * One entry from an option provider; MapOptionItem copies these fields into a menu item, or only
 * the separator flag when IsSeparator is set.
 */
namespace Mimerex.WebApp.Models.Commands;

public class ContextMenuOptionItem
{
    public string Text { get; set; }

    public string? OnClick { get; set; }

    public string? Icon { get; set; }

    public string? IconClass { get; set; }

    public string? Color { get; set; }

    public bool Selected { get; set; }

    public bool Selectable { get; set; }

    public bool IsSeparator { get; set; }
}
