using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.TagHelpers.Inputs
{
    /// <summary>
    /// Tag helper rendering the fluent-radio-group component.
    /// Each option is rendered as a &lt;fluent-radio&gt; with an associated &lt;fluent-label&gt;
    /// to work around FluentUI label issues.
    /// Selected value is resolved from the bound model via for attribute (ModelExpression).
    /// 
    /// Example:
    /// 
    ///     @Html.LocalizedLabelFor(m => m.ScheduledReportCreate.Enumeration)
    ///     <mimerex-radiogroup for="ScheduledReportCreate.Enumeration" items="typeItems"></mimerex-radiogroup>
    /// </summary>
    [HtmlTargetElement("mimerex-radiogroup", TagStructure = TagStructure.NormalOrSelfClosing)]
    public class RadioGroup : MimerexInputTagHelperBase
    {
        /// <summary>
        /// SelectList items in standard ASP.NET format. Text = display label, Value = radio value.
        /// </summary>
        [HtmlAttributeName("items")]
        public IEnumerable<SelectListItem> Items { get; set; }

        /// <summary>
        /// Radio group orientation: "vertical" (default) or "horizontal".
        /// </summary>
        [HtmlAttributeName("orientation")]
        public string Orientation { get; set; } = "vertical";

        /// <summary>
        /// Places the field label above the group instead of using the base class's default
        /// position.
        /// </summary>
        protected override string LabelPosition => "above";

        protected override IHtmlContent BuildInput()
        {
            // The group's value comes from the bound model; when the model is null no value
            // attribute is written and no radio starts selected.
            var value = For?.Model?.ToString();
            var items = Items ?? Enumerable.Empty<SelectListItem>();
            var baseId = For?.Name ?? "radio";
            var itemList = items.ToList();

            var tag = new TagBuilder("fluent-radio-group");
            ApplyCommonInputAttributes(tag);
            tag.MergeAttribute("orientation", Orientation);

            if (value != null)
                tag.MergeAttribute("value", value);

            for (int i = 0; i < itemList.Count; i++)
            {
                var item = itemList[i];
                // Radio ids are the bound name plus the item value, e.g. "Report.Type_2". Two
                // items with the same Value get the same id, and their labels will click the first
                // match.
                var radioId = baseId + "_" + item.Value;

                var radio = new TagBuilder("fluent-radio");
                radio.MergeAttribute("id", radioId);
                radio.MergeAttribute("value", item.Value);
                if (item.Disabled)
                    radio.Attributes["disabled"] = "";
                tag.InnerHtml.AppendHtml(radio);

                // Workaround for FluentUI label issue:
                // clicking the label forwards the click to the corresponding <fluent-radio>.
                var label = new TagBuilder("fluent-label");
                // Disabled items get a label without a click handler or pointer cursor, so
                // clicking their label selects nothing.
                if (!item.Disabled)
                {
                    // The id is passed through Enc before it goes inside the quoted JavaScript
                    // string of the onclick handler.
                    label.MergeAttribute("onclick", "document.getElementById('" + Enc(radioId) + "')?.click()");
                    label.MergeAttribute("style", "cursor:pointer");
                }
                // Append encodes the item text, so markup in Text is shown literally.
                label.InnerHtml.Append(item.Text);
                tag.InnerHtml.AppendHtml(label);
            }

            return tag;
        }
    }
}
