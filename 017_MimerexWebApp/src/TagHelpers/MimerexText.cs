using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System.Threading.Tasks;

namespace Mimerex.WebApp.TagHelpers;

[HtmlTargetElement("mimerex-text", TagStructure = TagStructure.NormalOrSelfClosing)]
public class MimerexText : TagHelper
{
    [HtmlAttributeName("intent")]
    public string Intent { get; set; } = "normal"; // pageTitle, heading, title, normal (default), small

    [HtmlAttributeName("truncate")]
    public bool Truncate { get; set; } = false; // default is false

    [HtmlAttributeName("disabled")]
    public bool Disabled { get; set; } = false;

    [HtmlAttributeName("class")]
    public string? Class { get; set; }

    public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
    {
        output.TagName = "fluent-text";
        // Forces an explicit end tag even when the helper is used self-closing, since child
        // content is written between the tags.
        output.TagMode = TagMode.StartTagAndEndTag;

        // Determine size and weight using a switch expression with named types
        var (size, weight) = Intent switch
        {
            "pageTitle" => (size: "500", weight: "semibold"),
            "heading"   => (size: "400", weight: "semibold"),
            "title"     => (size: "300", weight: "semibold"),
            "normal"    => (size: "300", weight: "regular"),
            "small"     => (size: "200", weight: "regular"),
            _           => (size: "300", weight: "regular")
        };

        output.Attributes.SetAttribute("size", size);
        output.Attributes.SetAttribute("weight", weight);

        // Both nowrap and truncate are added so long text stays on one line and is cut off instead
        // of wrapping.
        if (Truncate)
        {
            output.Attributes.Add(new TagHelperAttribute("nowrap"));
            output.Attributes.Add(new TagHelperAttribute("truncate"));
        }

        // Avoid setting "color" attribute directly to fluent-text if it is a disabled text
        // Due to CSP validation issue (see: https://github.com/microsoft/fluentui/issues/35136)

        string? cssClass = Class;

        // Disabled styling is applied through a CSS class rather than a color attribute, and is
        // appended so any caller-supplied classes are kept.
        if (Disabled)
        {
            cssClass = string.IsNullOrWhiteSpace(cssClass)
                ? "mimerex-text-disabled"
                : cssClass + " mimerex-text-disabled";
        }

        // The class attribute is written only when non-blank, so an empty Class with Disabled
        // false leaves the element without a class.
        if (!string.IsNullOrWhiteSpace(cssClass))
        {
            output.Attributes.SetAttribute("class", cssClass);
        }

        // "child content" is basically the text between <mimerex-text></mimerex-text> tags
        TagHelperContent tagContent = await output.GetChildContentAsync();
        // Only the inner content is rendered inside fluent-text; the original mimerex-text tag is
        // replaced by the element name set above.
        output.Content.SetHtmlContent(tagContent);
    }
}
