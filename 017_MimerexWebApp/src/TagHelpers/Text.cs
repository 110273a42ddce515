/*
 * Renders a `<mimerex-text>` element as a styled text element chosen by its required intent
 * attribute. Process turns the intent into the output tag, a class list and, for title intents,
 * heading accessibility attributes. The element becomes a span, or a p for errorText. Title
 * intents keep that element and only gain role="heading" with a level.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Razor.TagHelpers;

namespace Mimerex.WebApp.TagHelpers
{
    /// <summary>
    /// Four of these values are titles with levels 1 to 4. The rest only select a style class.
    /// </summary>
    public enum TextIntent
    {
        pageTitle, detailTitle, sectionTitle, cardTitle, bodyText, bodyTextBold, 
        listText, menuText, descriptionText, labelText, captionText, microText, errorText, breadcrumb, light, warningText
    }

    [HtmlTargetElement("mimerex-text", Attributes = "intent")]
    public class Text : TagHelper
    {
        public TextIntent Intent { get; set; }
        /// <summary>
        /// Extra classes appended after the intent class; Razor binds this from the x-css-class
        /// attribute.
        /// </summary>
        public string XCssClass { get; set; }

        public override void Process(TagHelperContext context, TagHelperOutput output)
        {
            output.TagName = Intent == TextIntent.errorText ? "p" : "span";

            // Stays empty except for the four title intents, where it holds "h1" to "h4" and later
            // supplies the aria-level.
            var htmlTag = "";
            var intentCss = "";
            switch (Intent)
            {
                // Each case prefixes its class with a space, so it can be appended directly after
                // the base class.
                case TextIntent.pageTitle:
                    htmlTag = "h1";
                    intentCss = " " + XStyle.Text.PageTitle_Text;
                    break;
                case TextIntent.detailTitle:
                    htmlTag = "h2";
                    intentCss = " " + XStyle.Text.DetailTitle_Text;
                    break;
                case TextIntent.sectionTitle:
                    htmlTag = "h3";
                    intentCss = " " + XStyle.Text.SectionTitle_Text;
                    break;
                case TextIntent.cardTitle:
                    htmlTag = "h4";
                    intentCss = " " + XStyle.Text.CardTitle_Text;
                    break;
                case TextIntent.bodyText:
                    intentCss = " " + XStyle.Text.BodyText_Text;
                    break;
                case TextIntent.bodyTextBold:
                    intentCss = " " + XStyle.Text.BodyTextBold_Text;
                    break;
                case TextIntent.listText:
                    intentCss = " " + XStyle.Text.ListText_Text;
                    break;
                case TextIntent.menuText:
                    intentCss = " " + XStyle.Text.MenuText_Text;
                    break;
                case TextIntent.descriptionText:
                    intentCss = " " + XStyle.Text.DescriptionText_Text;
                    break;
                case TextIntent.labelText:
                    intentCss = " " + XStyle.Text.LabelText_Text;
                    break;
                case TextIntent.captionText:
                    intentCss = " " + XStyle.Text.CaptionText_Text;
                    break;
                case TextIntent.microText:
                    intentCss = " " + XStyle.Text.MicroText_Text;
                    break;
                case TextIntent.errorText:
                    intentCss = " " + XStyle.Text.ErrorText_Text;
                    break;
                case TextIntent.breadcrumb:
                    intentCss = " " + XStyle.Text.Breadcrumb_Text;
                    break;
                // Both light and warningText get the same class as microText.
                case TextIntent.light:
                    intentCss = " " + XStyle.Text.MicroText_Text;
                    break;
                case TextIntent.warningText:
                    intentCss = " " + XStyle.Text.MicroText_Text;
                    break;
                default:
                    break;
            }

            var cssClass = "";
            // The base class is always present. The default intent adds nothing, so only the base
            // class is output.
            cssClass = XStyle.Text.Text_Base + intentCss;
            // Blank or whitespace-only extras are dropped. For example, cardTitle with "mt-2"
            // yields Text_Base, then CardTitle_Text, then mt-2.
            if (!string.IsNullOrWhiteSpace(XCssClass))
            {
                cssClass += " " + XCssClass;
            }
            output.Attributes.Add("class", cssClass);
            if (htmlTag != "")
            {
                output.Attributes.Add("role", "heading");
                // The level is the digit after "h", so "h3" gives aria-level 3.
                output.Attributes.Add("aria-level", htmlTag[1]);
            }
        }
    }
}
