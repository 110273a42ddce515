/*
 * Renders a fluent-dropdown that wraps a fluent-listbox of fluent-option elements built from
 * Items. The bound model value, as a string, becomes the dropdown's value and decides which
 * options are marked selected. When the model is null, each item's own Selected flag is used
 * instead. The field wrapper, label and messages come from the base class's Process, which calls
 * BuildInput.
 */
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Razor.TagHelpers;

namespace Mimerex.WebApp.TagHelpers.Inputs;

[HtmlTargetElement("mimerex-dropdown", TagStructure = TagStructure.NormalOrSelfClosing)]
public class DropDown : MimerexInputTagHelperBase
{
    [HtmlAttributeName("items")]
    public IEnumerable<SelectListItem>? Items { get; set; }

    [HtmlAttributeName("placeholder")]
    public string? Placeholder { get; set; }

    protected override IHtmlContent BuildInput()
    {
        var selectedValue = For?.Model?.ToString();
        // Null Items renders an empty listbox instead of failing.
        var items = Items ?? Enumerable.Empty<SelectListItem>();

        var tag = new TagBuilder("fluent-dropdown");
        ApplyCommonInputAttributes(tag);

        if (!string.IsNullOrEmpty(Placeholder))
        {
            tag.MergeAttribute("placeholder", Placeholder);
        }

        if (selectedValue != null)
        {
            tag.MergeAttribute("value", selectedValue);
        }

        var listBox = new TagBuilder("fluent-listbox");
        foreach (var item in items)
        {
            // Matching ignores case, so model "abc" selects an item whose Value is "ABC"; items
            // differing only by case are all marked selected.
            var isSelected = selectedValue != null
                ? string.Equals(selectedValue, item.Value, StringComparison.OrdinalIgnoreCase)
                : item.Selected;

            var option = new TagBuilder("fluent-option");
            option.MergeAttribute("value", item.Value);
            if (isSelected)
            {
                option.Attributes["selected"] = "";
            }
            if (item.Disabled)
            {
                option.Attributes["disabled"] = "";
            }
            // Append HTML-encodes the item text, so markup in Text shows as literal characters.
            option.InnerHtml.Append(item.Text);
            listBox.InnerHtml.AppendHtml(option);
        }

        tag.InnerHtml.AppendHtml(listBox);
        return tag;
    }
}
