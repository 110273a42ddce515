using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Razor.TagHelpers;

namespace Mimerex.WebApp.TagHelpers.Inputs
{
    /// <summary>
    /// Tag helper rendering the fluent-textarea component.
    /// Supports placeholder, max-length, auto-resize, and resize mode
    /// (vertical / horizontal / both / none).
    /// 
    /// Example:
    /// 
    ///     @Html.LocalizedLabelFor(m => m.ScheduledReportCreate.Criteria)
    ///     <mimerex-textarea for="ScheduledReportCreate.Criteria" placeholder="Enter criteria here..."></mimerex-textarea>
    /// </summary>
    [HtmlTargetElement("mimerex-textarea", TagStructure = TagStructure.NormalOrSelfClosing)]
    public class TextArea : MimerexInputTagHelperBase
    {
        [HtmlAttributeName("placeholder")]
        public string Placeholder { get; set; }

        [HtmlAttributeName("max-length")]
        public int MaxLength { get; set; }

        [HtmlAttributeName("autoresize")]
        public bool AutoResize { get; set; }

        /// <summary>
        /// Resize mode: "vertical", "horizontal", "both", or "none".
        /// </summary>
        [HtmlAttributeName("resize")]
        public string Resize { get; set; }

        protected override IHtmlContent BuildInput()
        {
            var tag = new TagBuilder("fluent-textarea");
            ApplyCommonInputAttributes(tag);

            if (!string.IsNullOrEmpty(Placeholder))
                tag.MergeAttribute("placeholder", Placeholder);
            // Zero or a negative value means no limit, so no maxlength attribute is written.
            if (MaxLength > 0)
                tag.MergeAttribute("maxlength", MaxLength.ToString());
            if (AutoResize)
                tag.Attributes["auto-resize"] = "";
            // The value is forwarded without checking it against the documented modes.
            if (!string.IsNullOrEmpty(Resize))
                tag.MergeAttribute("resize", Resize);

            // The model text becomes the encoded inner content, which the component uses as its
            // initial value. A null model gives an empty field.
            tag.InnerHtml.Append(For?.Model?.ToString() ?? "");

            return tag;
        }
    }
}
