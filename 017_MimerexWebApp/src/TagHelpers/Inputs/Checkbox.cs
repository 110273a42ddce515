using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Razor.TagHelpers;

namespace Mimerex.WebApp.TagHelpers.Inputs;

[HtmlTargetElement("mimerex-checkbox", TagStructure = TagStructure.NormalOrSelfClosing)]
public class Checkbox : MimerexInputTagHelperBase
{
    // Checkbox uses label-after (label sits to the right of the input, not above)
    protected override string LabelPosition => "after";

    // Checkbox label toggles the checkbox when clicked
    protected override bool LabelClicksInput => true;

    // Attributes

    [HtmlAttributeName("onclick")]
    public string? OnClick { get; set; }

    /// <summary>
    /// Renders the checkbox in its indeterminate (third) state.
    /// </summary>
    [HtmlAttributeName("indeterminate")]
    public bool Indeterminate { get; set; }

    /// <summary>
    /// Render as fluent-switch (toggle) instead of fluent-checkbox.
    /// </summary>
    [HtmlAttributeName("switch")]
    public bool Switch { get; set; }

    protected override IHtmlContent BuildInput()
    {
        // Only a bool model true checks the box; null or non-bool models render unchecked.
        var isChecked = For?.Model is bool b ? b : false;

        var tagName = Switch ? "fluent-switch" : "fluent-checkbox";
        var tag = new TagBuilder(tagName);
        ApplyCommonInputAttributes(tag);

        if (isChecked)
        {
            tag.Attributes["checked"] = "";
        }

        // Indeterminate is ignored for switches, which have only two states.
        if (Indeterminate && !Switch)
        {
            tag.Attributes["indeterminate"] = "";
        }

        if (!string.IsNullOrEmpty(OnClick))
        {
            // Any caller onclick lands on the input element, so label clicks that call click()
            // also run it.
            tag.MergeAttribute("onclick", OnClick);
        }

        return tag;
    }
}
