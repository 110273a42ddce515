/*
 * Renders a rating input as a mimerex-rating-component element, with the current value turned into
 * a whole-number string and the max, size, color and optional icon settings copied from the tag's
 * attributes.
 */
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Razor.TagHelpers;

namespace Mimerex.WebApp.TagHelpers.Inputs
{
    [HtmlTargetElement("mimerex-rating", TagStructure = TagStructure.NormalOrSelfClosing)]
    public class Rating : MimerexInputTagHelperBase
    {
        [HtmlAttributeName("max")]
        public int Max { get; set; } = 5;

        [HtmlAttributeName("size")]
        public string Size { get; set; } = "extra-large";

        [HtmlAttributeName("color")]
        public string Color { get; set; } = "neutral";

        [HtmlAttributeName("icon-filled")]
        public string? IconFilled { get; set; }

        [HtmlAttributeName("icon-outline")]
        public string? IconOutline { get; set; }

        protected override IHtmlContent BuildInput()
        {
            // Whole numbers are expected, so double and float values are cast to int, which cuts
            // off the fraction: 3.7 becomes "3". Other types use ToString, and a null model or
            // missing For binding gives "0".
            var value = For?.Model switch
            {
                int i => i.ToString(),
                double d => ((int)d).ToString(),
                float f => ((int)f).ToString(),
                _ => For?.Model?.ToString() ?? "0"
            };

            var tag = new TagBuilder("mimerex-rating-component");
            ApplyCommonInputAttributes(tag);
            tag.MergeAttribute("value", value);
            tag.MergeAttribute("max", Max.ToString());
            tag.MergeAttribute("size", Size);
            tag.MergeAttribute("color", Color);
            // The icon attributes are emitted only when they are non-empty, so they are absent
            // when not set.
            if (!string.IsNullOrEmpty(IconFilled))
                tag.MergeAttribute("icon-filled", IconFilled);
            if (!string.IsNullOrEmpty(IconOutline))
                tag.MergeAttribute("icon-outline", IconOutline);

            return tag;
        }
    }
}
