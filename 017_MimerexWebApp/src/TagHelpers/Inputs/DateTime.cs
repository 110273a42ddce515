using Mimerex.WebApp.Infrastructure;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System.Globalization;

namespace Mimerex.WebApp.TagHelpers.Inputs;

[HtmlTargetElement("mimerex-datetime", TagStructure = TagStructure.WithoutEndTag)]
public class DateTime : MimerexInputTagHelperBase
{
    [HtmlAttributeName("date-only")]
    public bool DateOnly { get; set; }

    /// <summary>
    /// Optional min date/time—typically a static DateTime value.
    /// </summary>
    [HtmlAttributeName("min")]
    public System.DateTime? Min { get; set; }

    /// <summary>
    /// Optional max date/time—typically a static DateTime value.
    /// </summary>
    [HtmlAttributeName("max")]
    public System.DateTime? Max { get; set; }

    /// <summary>
    /// Optional min field name for dynamic client-side range validation.
    /// At runtime, the client checks that the picked value &gt;= the named field's date.
    /// </summary>
    [HtmlAttributeName("min-field")]
    public string? MinField { get; set; }

    /// <summary>
    /// Optional max field name for dynamic client-side range validation.
    /// At runtime, the client checks that the picked value &lt;= the named field's date.
    /// </summary>
    [HtmlAttributeName("max-field")]
    public string? MaxField { get; set; }

    /// <summary>
    /// Optional static default value for new records (when no input value is provided).
    /// </summary>
    [HtmlAttributeName("default-value")]
    public System.DateTime? DefaultValue { get; set; }

    protected override IHtmlContent BuildInput()
    {
        var model = For?.Model;
        // ISO format invariant for value attribute; component parses on client.
        var valueStr = model switch
        {
            System.DateTime dt => dt.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
            System.DateTimeOffset dto => dto.DateTime.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
            _ => model?.ToString() ?? string.Empty
        };

        var person = PersonPrincipal.CurrentPerson;
        // Falls back to the request culture when the person has no culture set.
        var cultureName = person.GetCultureInfo() ?? CultureInfo.CurrentCulture.Name;
        var windowsTimeZone = person.TimeZoneWithFallback;

        // Convert Windows time zone to IANA for the client component.
        System.TimeZoneInfo.TryConvertWindowsIdToIanaId(windowsTimeZone, out var ianaTimeZone);

        var tag = new TagBuilder("mimerex-datetime-component");
        ApplyCommonInputAttributes(tag);
        tag.MergeAttribute("value", valueStr);
        tag.MergeAttribute("locale", cultureName);
        // Date-only values get no timezone, so a date is not shifted across midnight.
        if (!string.IsNullOrEmpty(ianaTimeZone) && !DateOnly)
        {
            tag.MergeAttribute("timezone", ianaTimeZone);
        }

        if (DateOnly)
        {
            tag.Attributes["date-only"] = "";
        }

        if (Min.HasValue)
        {
            tag.MergeAttribute("min", Min.Value.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
        }

        if (Max.HasValue)
        {
            tag.MergeAttribute("max", Max.Value.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
        }

        if (!string.IsNullOrEmpty(MinField))
        {
            tag.MergeAttribute("min-field", MinField);
        }

        if (!string.IsNullOrEmpty(MaxField))
        {
            tag.MergeAttribute("max-field", MaxField);
        }

        if (DefaultValue.HasValue)
        {
            tag.MergeAttribute("default-value", DefaultValue.Value.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
        }

        // Compute invalid message with date format for pattern-mismatch validation
        var culture = CultureInfo.GetCultureInfo(cultureName);
        // The message shows the user's culture pattern, while the value attribute stays in
        // invariant ISO form.
        var dateFormat = culture.DateTimeFormat.ShortDatePattern;

        // Pattern validation message (date format)
        if (DateOnly)
        {
            PatternValidationMessage = Mimerex.WebApp.Resources.Localization.InvalidFormat + " (" + dateFormat + ")";
        }
        else
        {
            var timeFormat = culture.DateTimeFormat.ShortTimePattern;
            PatternValidationMessage = Mimerex.WebApp.Resources.Localization.InvalidFormat + " (" + dateFormat + " " + timeFormat + ")";
        }

        // Range validation messages (for min/max)
        if (Min.HasValue)
        {
            // "d" gives the short date and "g" the short date and time in the user's culture.
            var formatted = Min.Value.ToString(DateOnly ? "d" : "g", culture);
            RangeUnderflowMessage = string.Format(Mimerex.WebApp.Resources.Localization.DateMustNotBeBefore, formatted);
        }
        else if (!string.IsNullOrEmpty(MinField))
        {
            // With a field-based bound the limit is only known on the client, so an ellipsis
            // stands in the message.
            RangeUnderflowMessage = string.Format(Mimerex.WebApp.Resources.Localization.DateMustNotBeBefore, "…");
        }

        if (Max.HasValue)
        {
            var formatted = Max.Value.ToString(DateOnly ? "d" : "g", culture);
            RangeOverflowMessage = string.Format(Mimerex.WebApp.Resources.Localization.DateMustNotBeAfter, formatted);
        }
        else if (!string.IsNullOrEmpty(MaxField))
        {
            RangeOverflowMessage = string.Format(Mimerex.WebApp.Resources.Localization.DateMustNotBeAfter, "…");
        }

        return tag;
    }
}
