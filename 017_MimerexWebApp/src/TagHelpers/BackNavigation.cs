/*
 * Turns a self-closing mimerex-back-navigation element into a transparent, icon-only
 * fluent-anchor-button that links to Href and holds a left-arrow icon. Besides normal clicks, it
 * handles a middle click: mousedown cancels the browser's default for button 1, and mouseup opens
 * the same link in a new tab.
 */
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Razor.TagHelpers;

namespace Mimerex.WebApp.TagHelpers
{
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
            // The source element has no end tag, so the mode must be switched here, or the icon
            // content set below would not be written.
            output.TagMode = TagMode.StartTagAndEndTag;

            // Encoded as a script string for the middle-click handler; attribute values are
            // HTML-encoded by the tag helper output.
            var encodedHref = JavaScriptEncoder.Default.Encode(Href ?? string.Empty);

            output.Attributes.SetAttribute("appearance", "transparent");
            output.Attributes.SetAttribute("icon-only", "true");
            output.Attributes.SetAttribute("href", Href);
            // With no aria-label given, the button is announced as "Back".
            output.Attributes.SetAttribute("aria-label", AriaLabel ?? "Back");
            // The base class is always present and the caller's class goes after it, e.g.
            // Class="x" gives "page__back-navigation x"; a blank or whitespace class gives the
            // base class alone.
            output.Attributes.SetAttribute("class", string.IsNullOrWhiteSpace(Class) ? "page__back-navigation" : $"page__back-navigation {Class}");
            // event.button 1 is the middle button. Cancelling its default on press leaves the
            // mouseup handler as the one that acts.
            output.Attributes.SetAttribute("onmousedown", "if(event.button===1){event.preventDefault();}");
            output.Attributes.SetAttribute("onmouseup", $"if(event.button===1){{window.open('{encodedHref}','_blank');}}");

            output.Content.SetHtmlContent(
                "<div class=\"page__back-navigation__icon icon-ic_fluent_arrow_left_20_filled\"></div>");
        }
    }

}
