/*
 * Renders the HTML editor input as a div wrapper in the input slot whose data-editor-* attributes
 * carry the editor options, with a textarea inside holding the bound value. BuildInput reads the
 * properties set from markup, maps the config enum to a string name and builds the wrapper first.
 * It then lets the base class's ApplyCommonInputAttributes fill the textarea before adjusting it.
 */
using Mimerex.API.Common;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System;
using System.Collections.Generic;

namespace Mimerex.WebApp.TagHelpers.Inputs
{
    /// <summary>
    /// Tag helper rendering the mimerex-htmleditor web component.
    /// It renders textarea with custom data-* attributes. The web component takes textarea placed within itself
    /// and initializes underlying tinymce editor with options from the textarea.
    /// 
    /// Example:
    /// 
    ///     <mimerex-htmleditor for="Event" config-name="@HtmlEditorConfigName.Act">
    ///         @if (Model.Event != null) { @Model.Event.Title }
    ///     </mimerex-htmleditor>
    ///
    /// Example of minimalized mode:
    ///
    ///     <mimerex-htmleditor config-name="@HtmlEditorConfigName.Minimalized"></mimerex-htmleditor>
    /// </summary>
    [HtmlTargetElement("mimerex-htmleditor", TagStructure = TagStructure.NormalOrSelfClosing)]
    public class HtmlEditor : MimerexInputTagHelperBase
    {
        [HtmlAttributeName("config-name")]
        public HtmlEditorConfigName ConfigName { get; set; }

        [HtmlAttributeName("upload-id")]
        public Guid? UploadId { get; set; }

        [HtmlAttributeName("mention")]
        public bool Mention { get; set; }

        [HtmlAttributeName("kb")]
        public bool Kb { get; set; }

        [HtmlAttributeName("kb-section-id")]
        public int? KbSectionId { get; set; }

        [HtmlAttributeName("translation-url")]
        public string? TranslationUrl { get; set; }

        [HtmlAttributeName("translation-language")]
        public string? TranslationLanguage { get; set; }

        protected override IHtmlContent BuildInput()
        {
            // A null style setting becomes an empty string, so data-editor-css is still emitted,
            // just with no value.
            var htmlstyle = DbProperty.ServiceDesk_HtmlStyle ?? "";

            var tag = new TagBuilder("div");
            tag.MergeAttribute("slot", "input");
            tag.AddCssClass("mimerex-htmleditor-wrapper");
            // These flags go on the wrapper div as valueless presence attributes, not as
            // true/false values.
            if (Required) tag.Attributes["required"] = "";
            if (Disabled) tag.Attributes["disabled"] = "";
            if (ReadOnly) tag.Attributes["readonly"] = "";

            // Turns the model expression name into a flat id. For example, "Items[0].Title"
            // becomes "Items_0_Title": dots and opening brackets turn into underscores and closing
            // brackets are dropped. Without a For binding the id is empty.
            var fieldId = For?.Name?.Replace('.', '_').Replace('[', '_').Replace("]", "") ?? "";

            // Any enum value not listed here maps to an empty config name.
            var configName = ConfigName switch
            {
                HtmlEditorConfigName.Act => "act",
                HtmlEditorConfigName.Minimalized => "minimalized",
                HtmlEditorConfigName.AssetCheck => "assetCheck",
                HtmlEditorConfigName.ServiceDescription => "serviceDescription",
                _ => ""
            };

            // Every data-editor-* attribute is always written, and options that are not set become
            // empty strings. Each attribute is therefore present even when it carries no value.
            tag.MergeAttribute("data-editor-field-id", fieldId);
            tag.MergeAttribute("data-editor-config", configName);
            tag.MergeAttribute("data-editor-upload-id", UploadId?.ToString() ?? "");
            tag.MergeAttribute("data-editor-css", htmlstyle);
            // Flags are written as "true" or as an empty string, never as "false".
            tag.MergeAttribute("data-editor-mention", Mention ? "true" : "");
            tag.MergeAttribute("data-editor-kb", Kb ? "true" : "");
            tag.MergeAttribute("data-editor-kb-section-id", KbSectionId?.ToString() ?? "");
            tag.MergeAttribute("data-editor-translation-url", TranslationUrl ?? "");
            tag.MergeAttribute("data-editor-translation-language", TranslationLanguage ?? "");

            var textarea = new TagBuilder("textarea");
            ApplyCommonInputAttributes(textarea);
            // Drops any slot attribute the common helper put on the textarea, so that only the
            // wrapper div carries slot="input".
            textarea.Attributes.Remove("slot");
            textarea.AddCssClass("mimerex-htmleditor-source");
            textarea.MergeAttribute("style", "height:335px");
            // Append HTML-encodes the model text, so markup stored in the value goes into the
            // textarea as its raw text content and is not parsed as child elements.
            textarea.InnerHtml.Append(For?.Model?.ToString() ?? "");
            tag.InnerHtml.AppendHtml(textarea);

            return tag;
        }
    }
}
