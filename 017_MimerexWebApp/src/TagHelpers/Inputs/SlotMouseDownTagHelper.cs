using Microsoft.AspNetCore.Razor.TagHelpers;

namespace Mimerex.WebApp.TagHelpers.Inputs
{
    /// <summary>
    /// Prevents losing focus (and blur event) when the user clicks
    /// a slotted element of the text input.
    /// </summary>
    [HtmlTargetElement("*", Attributes = "slot", ParentTag = "mimerex-textinput")]
    public class SlotMouseDownTagHelper : TagHelper
    {
        /// <summary>
        /// Runs for every element with a slot attribute placed directly inside mimerex-textinput,
        /// overwriting any onmousedown it already has.
        /// </summary>
        public override void Process(TagHelperContext context, TagHelperOutput output)
        {
            output.Attributes.SetAttribute("onmousedown", "event.preventDefault()");
        }
    }
}
