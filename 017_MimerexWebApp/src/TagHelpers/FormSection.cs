/*
 * Wraps a block of form fields in either a large mimerex-card, which is the default, or a plain
 * div. The wrapper holds a section div with an optional heading and a form-layout div containing
 * the child content. When expandable, the same section is nested in a fluent-accordion item, and
 * the heading goes into that item's heading slot. TwoColumns adds a column modifier to the layout
 * class, and Disabled adds a modifier to the section class. Title and subtitle are HTML-encoded
 * before they are inserted.
 */
using Microsoft.AspNetCore.Razor.TagHelpers;
using System.Net;
using System.Threading.Tasks;

namespace Mimerex.WebApp.TagHelpers
{
    [HtmlTargetElement("mimerex-formsection", TagStructure = TagStructure.NormalOrSelfClosing)]
    public class FormSection : TagHelper
    {
        [HtmlAttributeName("card")]
        public bool Card { get; set; } = true;

        [HtmlAttributeName("title")]
        public string Title { get; set; }

        [HtmlAttributeName("subtitle")]
        public string Subtitle { get; set; }

        [HtmlAttributeName("two-columns")]
        public bool TwoColumns { get; set; }

        [HtmlAttributeName("disabled")]
        public bool Disabled { get; set; }

        [HtmlAttributeName("expandable")]
        public bool Expandable { get; set; }

        [HtmlAttributeName("expanded")]
        public bool Expanded { get; set; }

        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            if (Card)
            {
                output.TagName = "mimerex-card";
                output.Attributes.SetAttribute("size", "large");
                output.Attributes.SetAttribute("half-content", "");
                // Class is not a bound property here, so a class written in markup stays in the
                // output attributes and is kept in front of the wrapper class, e.g. class="x"
                // gives "x form-layout__card-wrapper". The div branch leaves such a class as
                // written.
                var existing = output.Attributes["class"]?.Value?.ToString();
                var cardClass = string.IsNullOrWhiteSpace(existing) ? "form-layout__card-wrapper" : $"{existing} form-layout__card-wrapper";
                output.Attributes.SetAttribute("class", cardClass);
            }
            else
            {
                output.TagName = "div";
            }

            // This ensures an end tag even when the element was written self-closing.
            output.TagMode = TagMode.StartTagAndEndTag;

            // The children are rendered once and then appended as HTML inside the innermost layout
            // div in either branch.
            var childContent = await output.GetChildContentAsync();

            // For example, TwoColumns=true gives "form-layout form-layout--cols-2".
            var divClass = TwoColumns ? "form-layout form-layout--cols-2" : "form-layout";

            var innerClass = "form-layout__section";
            if (Disabled)
            {
                // Disabled only adds this modifier class; no disabled attribute is set on any
                // element here.
                innerClass += " form-layout__section--disabled";
            }

            // Subtitle is encoded and inserted in parentheses after the title; the title
            // itself is encoded.
            string subtitleContent = !string.IsNullOrEmpty(Subtitle) ? $"<fluent-text class=\"mimerex-text-disabled\">({WebUtility.HtmlEncode(Subtitle)})</fluent-text>" : "";

            if (Expandable)
            {
                // The leading space lets the flag sit directly after the tag name, as in
                // "<fluent-accordion-item expanded>". Expanded has no effect unless Expandable is
                // set.
                string expandedState = Expanded ? " expanded" : "";
                output.Content.AppendHtml($"<fluent-accordion><fluent-accordion-item{expandedState}>");
                if (!string.IsNullOrWhiteSpace(Title))
                {
                    var (size, weight) = TextIntentHelper.GetAttributes(TextIntent.heading);
                    // The subtitle appears only inside the title line, so a blank title hides the
                    // subtitle too.
                    output.Content.AppendHtml($"<fluent-text slot=\"heading\" size=\"{size}\" weight=\"{weight}\">{WebUtility.HtmlEncode(Title)} {subtitleContent}</fluent-text>");
                }
                output.Content.AppendHtml($"<div class=\"{innerClass}\"><div class=\"{divClass}\">");
                output.Content.AppendHtml(childContent);
                // Both inner divs close before the accordion item and accordion close, so the
                // nesting mirrors the opening order.
                output.Content.AppendHtml("</div></div>");
                output.Content.AppendHtml("</fluent-accordion-item></fluent-accordion>");
            }
            else
            {
                // Without an accordion, the heading sits inside the section div, above the layout
                // div.
                output.Content.AppendHtml($"<div class=\"{innerClass}\">");
                if (!string.IsNullOrWhiteSpace(Title))
                {
                    var (size, weight) = TextIntentHelper.GetAttributes(TextIntent.heading);
                    output.Content.AppendHtml($"<fluent-text size=\"{size}\" weight=\"{weight}\">{WebUtility.HtmlEncode(Title)} {subtitleContent}</fluent-text>");
                }
                output.Content.AppendHtml($"<div class=\"{divClass}\">");
                output.Content.AppendHtml(childContent);
                output.Content.AppendHtml("</div></div>");
            }
        }
    }
}
