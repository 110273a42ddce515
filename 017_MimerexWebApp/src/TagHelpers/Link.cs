/*
 * Turns mimerex-link into an a element, setting class only when it is not blank and placing the
 * child content inside unchanged.
 */
using Microsoft.AspNetCore.Razor.TagHelpers;

namespace Mimerex.WebApp.TagHelpers;

[HtmlTargetElement("mimerex-link", TagStructure = TagStructure.NormalOrSelfClosing)]
public class Link : TagHelper
{
    [HtmlAttributeName("class")]
    public string? Class { get; set; }

    public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
    {
        output.TagName = "a";
        output.TagMode = TagMode.StartTagAndEndTag;

        if (!string.IsNullOrWhiteSpace(Class))
        {
            output.Attributes.SetAttribute("class", Class);
        }

        var childContent = await output.GetChildContentAsync();
        output.Content.SetHtmlContent(childContent);
    }
}
