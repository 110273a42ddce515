using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Resources;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System.Net;

namespace Mimerex.WebApp.TagHelpers.Inputs;

/// <summary>
/// Base class for Mimerex input tag helpers. Generates a fluent-field wrapping a fluent input,
/// with label and validation message support.
/// </summary>
public abstract class MimerexInputTagHelperBase : TagHelper
{
    // Attributes
    [HtmlAttributeName("asp-for")]
    public ModelExpression? For { get; set; }

    [HtmlAttributeName("label")]
    public string? Label { get; set; }

    [HtmlAttributeName("show-label")]
    public bool ShowLabel { get; set; } = true;

    [HtmlAttributeName("html-label")]
    public string? HtmlLabel { get; set; }

    [HtmlAttributeName("show")]
    public bool Show { get; set; } = true;

    [HtmlAttributeName("help")]
    public string? Help { get; set; }

    [HtmlAttributeName("required")]
    public bool Required { get; set; }

    [HtmlAttributeName("disabled")]
    public bool Disabled { get; set; }

    [HtmlAttributeName("read-only")]
    public bool ReadOnly { get; set; }

    [HtmlAttributeName("autofocus")]
    public bool Autofocus { get; set; }

    [HtmlAttributeName("class")]
    public string? Class { get; set; }

    [HtmlAttributeName("title")]
    public string? Title { get; set; }

    [HtmlAttributeNotBound]
    [ViewContext]
    public ViewContext ViewContext { get; set; } = default!;

    /// <summary>
    /// Label position on the fluent-field. "above" (default) or "after" (for checkboxes where
    /// the label sits next to the input).
    /// </summary>
    protected virtual string LabelPosition => "above";

    /// <summary>
    /// When true, the label is wrapped in a span with onclick that clicks the input.
    /// Use for checkboxes where clicking the label text should toggle the checkbox.
    /// </summary>
    protected virtual bool LabelClicksInput => false;

    /// <summary>
    /// Pattern validation message for inputs with pattern-mismatch flag (float, datetime).
    /// </summary>
    protected string? PatternValidationMessage { get; set; }

    /// <summary>
    /// Range underflow message for datetime min range validation.
    /// </summary>
    protected string? RangeUnderflowMessage { get; set; }

    /// <summary>
    /// Range overflow message for datetime max range validation.
    /// </summary>
    protected string? RangeOverflowMessage { get; set; }

    // Subclasses

    /// <summary>Builds the inner fluent input element (must include slot="input").</summary>
    protected abstract IHtmlContent BuildInput();

    protected static string Enc(object? value) =>
        WebUtility.HtmlEncode(value?.ToString() ?? "");

    // Action button support - override in subclasses to add picker button
    protected virtual IHtmlContent? BuildActionButton() => null;

    /// <summary>
    /// If true the action button is appended inline after fluent-field (side-by-side with input).
    /// If false it is placed via PostElement (below the fluent-field, stretching full-width).
    /// </summary>
    protected virtual bool InlineActionButton => true;

    // Child content support

    /// <summary>
    /// When true, non-empty child content of the tag helper is captured into CapturedChildContent.
    /// </summary>
    protected virtual bool UsesChildContent => false;

    protected TagHelperContent? CapturedChildContent { get; private set; }

    public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
    {
        // Only subclasses that opt in pay for rendering their children; whitespace-only content
        // leaves CapturedChildContent null.
        if (UsesChildContent)
        {
            // Read child content BEFORE Show check—must suppress if hidden
            var content = await output.GetChildContentAsync(useCachedResult: false);
            if (!content.IsEmptyOrWhiteSpace)
            {
                CapturedChildContent = content;
            }
        }

        // Runs even when Show is false, so captured content is read and then suppressed by the
        // Show check.
        Process(context, output);
    }

    public sealed override void Process(TagHelperContext context, TagHelperOutput output)
    {
        if (!Show)
        {
            output.SuppressOutput();
            return;
        }

        var inputHtml = BuildInput();
        var actionButtonHtml = BuildActionButton();
        var hasActionButton = actionButtonHtml != null;
        var showInline = hasActionButton && InlineActionButton;

        // Generate help element ID
        string? helpElementId = null;
        if (!string.IsNullOrEmpty(Help))
        {
            // Try to derive from model binding or use unique fallback
            helpElementId = "help_" + (For?.Name?.Replace('.', '_').Replace('[', '_').Replace("]", "")
                ?? Guid.NewGuid().ToString("N"));
        }

        // If action button will be inline, open div wrapper before fluent-field
        if (showInline)
        {
            // This div is only closed in PostElement when an action button exists, so opening and
            // closing share the showInline condition.
            output.PreElement.AppendHtml("<div class=\"mimerex-input-with-picker\">");
        }

        output.TagName = "fluent-field";
        output.TagMode = TagMode.StartTagAndEndTag;

        output.Attributes.SetAttribute("label-position", LabelPosition);
        if (!string.IsNullOrEmpty(Class))
        {
            output.Attributes.SetAttribute("class", Class);
        }
        if (!string.IsNullOrEmpty(Title))
        {
            output.Attributes.SetAttribute("title", Title);
        }

        var resolvedLabel = ResolveLabel();
        // Both null means no label element at all, which happens when ShowLabel is false and no
        // HtmlLabel is set.
        if (resolvedLabel != null || !string.IsNullOrEmpty(HtmlLabel))
        {
            var labelTag = new TagBuilder("fluent-label");
            labelTag.MergeAttribute("slot", "label");

            if (LabelClicksInput)
            {
                // Wrap label text in a span that clicks the input of the field
                var spanTag = new TagBuilder("span");
                spanTag.MergeAttribute("style", "cursor:pointer");
                // Forwards a click on the label text to the element carrying slot=input, which
                // ApplyCommonInputAttributes always sets.
                spanTag.MergeAttribute("onclick", "this.closest('fluent-field')?.querySelector('[slot=input]')?.click()");

                if (resolvedLabel != null)
                {
                    spanTag.InnerHtml.Append(resolvedLabel);
                }
                else
                {
                    // HtmlLabel is emitted unencoded, unlike the text label above.
                    spanTag.InnerHtml.AppendHtml(HtmlLabel!);
                }
                labelTag.InnerHtml.AppendHtml(spanTag);
            }
            else if (resolvedLabel != null)
            {
                labelTag.InnerHtml.Append(resolvedLabel);
            }
            else
            {
                labelTag.InnerHtml.AppendHtml(HtmlLabel!);
            }

            // Help icon inline after label text
            if (helpElementId != null)
            {
                // stopPropagation keeps the icon click from reaching the label's click handler, so
                // toggling help does not also toggle a checkbox.
                labelTag.InnerHtml.AppendHtml(
                    $" <span class=\"help-icon icon-ic_fluent_question_circle_20_filled\" title=\"{Enc(Help!)}\" " +
                    $"style=\"cursor:pointer\" " +
                    $"onclick=\"event.stopPropagation();" +
                    $"var h=document.getElementById('{helpElementId}');" +
                    $"if(h)h.style.display=h.style.display==='none'?'':'none';" +
                    $"return false;\"></span>");
            }
            output.Content.AppendHtml(labelTag);
        }

        output.Content.AppendHtml(inputHtml);

        // Default "required" error
        output.Content.AppendHtml(BuildMessage("value-missing", Mimerex.WebApp.Resources.Localization.FillInThisField));

        // Pattern validation (for float/datetime)
        if (PatternValidationMessage != null)
        {
            output.Content.AppendHtml(BuildMessage("pattern-mismatch", PatternValidationMessage));
        }

        // Range validation (for datetime min/max)
        if (RangeUnderflowMessage != null)
        {
            output.Content.AppendHtml(BuildMessage("range-underflow", RangeUnderflowMessage));
        }
        if (RangeOverflowMessage != null)
        {
            output.Content.AppendHtml(BuildMessage("range-overflow", RangeOverflowMessage));
        }

        // Server-side ModelState errors (must come AFTER client validation messages for precedence)
        if (For?.Name != null && ViewContext.ViewData.ModelState.TryGetValue(For.Name, out var entry) && entry.Errors.Count > 0)
        {
            output.Attributes.SetAttribute("aria-invalid", "true");
            foreach (var error in entry.Errors)
            {
                // Falls back to the exception text for errors raised during binding; entries with
                // neither text are skipped.
                var msg = !string.IsNullOrEmpty(error.ErrorMessage) ? error.ErrorMessage : error.Exception?.Message;
                if (!string.IsNullOrEmpty(msg))
                {
                    // No flag, so these messages are shown regardless of client validation state,
                    // in the danger colour.
                    var errorHtml = BuildMessage(flag: null, msg);
                    errorHtml.MergeAttribute("style", "color: var(--colorStatusDangerForeground1)");
                    output.Content.AppendHtml(errorHtml);
                }
            }
        }

        // Help text hidden by default, toggled on label icon click
        if (helpElementId != null)
        {
            // Starts hidden; the help icon's onclick toggles display on this id.
            var helpTag = BuildMessage(flag: null, Help!);
            helpTag.MergeAttribute("id", helpElementId);
            helpTag.MergeAttribute("style", "display:none");
            output.Content.AppendHtml(helpTag);
        }

        // Action button: inline (after fluent-field, within wrapper) or below (via PostElement)
        if (actionButtonHtml != null)
        {
            // The button always goes outside the fluent-field; inside the wrapper div when inline,
            // otherwise below on its own.
            output.PostElement.AppendHtml(actionButtonHtml);

            if (showInline)
            {
                output.PostElement.AppendHtml("</div>");  // Close wrapper div
            }
        }
    }

    protected void ApplyCommonInputAttributes(TagBuilder tag)
    {
        // Id for label association and help icon lookup.
        // Format: dots AND brackets replaced with underscores, removing closing brackets.
        // e.g. "Database[calls_].Number" → "Database_calls__Number"
        if (For?.Name != null)
        {
            // Example: "Database[calls_].Number" becomes "Database_calls__Number"; the id is
            // skipped if the result is empty.
            var id = For.Name.Replace('.', '_').Replace('[', '_').Replace("]", "");
            if (!string.IsNullOrEmpty(id))
            {
                tag.MergeAttribute("id", id);
            }
        }

        tag.MergeAttribute("slot", "input");
        // The name keeps the raw expression form so model binding can map the posted value back.
        tag.MergeAttribute("name", For?.Name ?? "");

        if (Required)
        {
            tag.Attributes["required"] = "";
        }
        if (Disabled)
        {
            tag.Attributes["disabled"] = "";
        }
        if (Autofocus)
        {
            tag.Attributes["autofocus"] = "";
        }
        if (ReadOnly)
        {
            tag.Attributes["readonly"] = "";
        }
    }

    /// <summary>
    /// A non-null flag also colours the message as an error; text is HTML-encoded.
    /// </summary>
    private static TagBuilder BuildMessage(string? flag, string? text)
    {
        var msg = new TagBuilder("fluent-text");
        msg.MergeAttribute("slot", "message");
        if (flag != null)
        {
            msg.MergeAttribute("flag", flag);
            msg.MergeAttribute("style", "color: var(--colorStatusDangerForeground1)");
        }
        msg.MergeAttribute("size", "200");
        msg.InnerHtml.Append(text ?? "");
        return msg;
    }

    /// <summary>
    /// Resolve the visible label text: explicit Label attribute, or DisplayName from ModelExpression.
    /// </summary>
    protected string? ResolveLabel()
    {
        // Respect ShowLabel flag
        if (!ShowLabel)
        {
            return null;
        }

        //If html label is rendered, we ignore text label
        if (!string.IsNullOrEmpty(HtmlLabel))
        {
            return null;
        }

        // Explicit Label wins, then DisplayName, then the property name; returns null when neither
        // For nor Label is set.
        return Label ?? For?.Metadata.DisplayName ?? For?.Metadata.PropertyName;
    }
}
