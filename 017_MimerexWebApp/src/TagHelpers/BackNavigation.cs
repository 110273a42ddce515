using System.Net;
using Microsoft.AspNetCore.Razor.TagHelpers;

namespace Mimerex.WebApp.TagHelpers
{
    /// <summary>
    /// Renders a back arrow as an icon-only transparent anchor button; it must be written without
    /// an end tag.
    /// </summary>
    [HtmlTargetElement("mimerex-back-navigation", TagStructure = TagStructure.WithoutEndTag)]
    public class BackNavigation : TagHelper
    {
        [HtmlAttributeName("href")]
        public string Href { get; set; }

        [HtmlAttributeName("aria-label")]
        public string AriaLabel { get; set; }

        [HtmlAttributeName("class")]
        public string Class { get; set; }

        public override void Process(TagHelperContext context, TagHelperOutput output)
        {
            output.TagName = "fluent-anchor-button";
            output.TagMode = TagMode.StartTagAndEndTag;

            // Encoded once and reused, so the href attribute and the middle-click script use the
            // same value.
            var encodedHref = WebUtility.HtmlEncode(Href);

            output.Attributes.SetAttribute("appearance", "transparent");
            output.Attributes.SetAttribute("icon-only", "true");
            output.Attributes.SetAttribute("href", encodedHref);
            // Defaults to "Back" when no label is given.
            output.Attributes.SetAttribute("aria-label", WebUtility.HtmlEncode(AriaLabel ?? "Back"));
            output.Attributes.SetAttribute("class", string.IsNullOrWhiteSpace(Class) ? "page__back-navigation" : $"page__back-navigation {Class}");
            // Middle click is suppressed on press and handled on release by opening the link in a
            // new tab.
            output.Attributes.SetAttribute("onmousedown", "if(event.button===1){event.preventDefault();}");
            output.Attributes.SetAttribute("onmouseup", $"if(event.button===1){{window.open('{encodedHref}','_blank');}}");

            output.Content.SetHtmlContent(
                "<div class=\"page__back-navigation__icon icon-ic_fluent_arrow_left_20_filled\"></div>");
        }
    }

}
