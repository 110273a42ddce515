/*
 * Renders a mimerex-float-component whose value attribute uses invariant formatting, with a dot
 * decimal separator. A locale attribute, taken from the current person's culture or else the
 * current culture's name, tells the client how to display and read the number. Only a
 * pattern-mismatch message is set, which the base Process emits after the input.
 */
using Mimerex.WebApp.Infrastructure;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System.Globalization;

namespace Mimerex.WebApp.TagHelpers.Inputs;

[HtmlTargetElement("mimerex-floatinput", TagStructure = TagStructure.NormalOrSelfClosing)]
public class FloatInput : MimerexInputTagHelperBase
{
    [HtmlAttributeName("placeholder")]
    public string? Placeholder { get; set; }

    protected override IHtmlContent BuildInput()
    {
        var person = PersonPrincipal.CurrentPerson;
        var cultureName = person.GetCultureInfo() ?? CultureInfo.CurrentCulture.Name;

        // Get invariant value (dot decimal separator) - avoid culture-specific formatting
        var valueStr = GetInvariantValue();

        var tag = new TagBuilder("mimerex-float-component");
        ApplyCommonInputAttributes(tag);
        tag.MergeAttribute("value", valueStr);
        tag.MergeAttribute("locale", cultureName);

        if (!string.IsNullOrEmpty(Placeholder))
        {
            tag.MergeAttribute("placeholder", Placeholder);
        }

        // No range constraints on float inputs; only pattern validation
        PatternValidationMessage = Mimerex.WebApp.Resources.Localization.WrongFormat;
        return tag;
    }

    /// <summary>
    /// Null model gives "". For double, float and decimal, 1234.5 becomes "1234.5" even under a
    /// comma-decimal culture. Other types go through ToString and an invariant double parse, so an
    /// int 7 gives "7". Text that fails to parse is passed through unchanged.
    /// </summary>
    private string GetInvariantValue()
    {
        if (For?.Model == null)
        {
            return "";
        }

        // Format using invariant culture (dot decimal separator)
        return For.Model switch
        {
            double d => d.ToString(CultureInfo.InvariantCulture),
            float f => f.ToString(CultureInfo.InvariantCulture),
            decimal m => m.ToString(CultureInfo.InvariantCulture),
            _ => double.TryParse(For.Model.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var val)
                ? val.ToString(CultureInfo.InvariantCulture)
                : For.Model.ToString() ?? ""
        };
    }
}
