/*
 * Maps a TextIntent to a Fluent text size and weight, then renders mimerex-text as fluent-text
 * with those attributes, optional truncation flags and a CSS class around its child content.
 */
using Microsoft.AspNetCore.Razor.TagHelpers;

namespace Mimerex.WebApp.TagHelpers;

public static class TextIntentHelper
{
    /// <summary>
    /// Values not listed fall back to size 300 regular, the same as normal; for example, small
    /// gives ("200", "regular").
    /// </summary>
    public static (string size, string weight) GetAttributes(TextIntent intent) => intent switch
    {
        TextIntent.pageTitle => ("500", "semibold"),
        TextIntent.heading => ("400", "semibold"),
        TextIntent.title => ("300", "semibold"),
        TextIntent.normal => ("300", "regular"),
        TextIntent.small => ("200", "regular"),
        _ => ("300", "regular")
    };
}

[HtmlTargetElement("mimerex-text", TagStructure = TagStructure.NormalOrSelfClosing)]
public class Text : TagHelper
{
    [HtmlAttributeName("intent")]
    public TextIntent Intent { get; set; }

    [HtmlAttributeName("truncate")]
    public bool Truncate { get; set; }

    [HtmlAttributeName("disabled")]
    public bool Disabled { get; set; }

    [HtmlAttributeName("class")]
    public string? Class { get; set; }

    public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
    {
        output.TagName = "fluent-text";
        output.TagMode = TagMode.StartTagAndEndTag;

        var (size, weight) = TextIntentHelper.GetAttributes(Intent);
        output.Attributes.SetAttribute("size", size);
        output.Attributes.SetAttribute("weight", weight);

        if (Truncate)
        {
            // Fluent UI uses boolean attributes `nowrap` + `truncate`
            output.Attributes.Add(new TagHelperAttribute("nowrap"));
            // Both flags are added as valueless attributes, so they render as bare names.
            output.Attributes.Add(new TagHelperAttribute("truncate"));
        }

        var cssClass = Class;
        // Disabled appends the disabled class to any given class, so "lead" becomes "lead
        // mimerex-text-disabled"; a blank class yields just "mimerex-text-disabled".
        if (Disabled)
        {
            cssClass = string.IsNullOrWhiteSpace(cssClass)
                ? "mimerex-text-disabled"
                : $"{cssClass} mimerex-text-disabled";
        }

        // No class attribute is written when the result is blank.
        if (!string.IsNullOrWhiteSpace(cssClass))
        {
            output.Attributes.SetAttribute("class", cssClass);
        }

        var childContent = await output.GetChildContentAsync();
        // The child content is set as HTML, so it is not encoded a second time.
        output.Content.SetHtmlContent(childContent);
    }
}
