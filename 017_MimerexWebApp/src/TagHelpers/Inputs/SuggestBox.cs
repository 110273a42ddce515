/*
 * Renders a suggest (autocomplete) input as a mimerex-suggest-component element whose attributes
 * configure where suggestions come from and how selections are shown. For most settings BuildInput
 * takes the value explicitly set on the tag first, then a value from the chosen preset, then a
 * built-in fallback. The preset table is static and shared by all instances. When no source-url is
 * set, the source URL is resolved from the preset's action and controller through an IUrlHelper.
 * An optional picker button is nested inside the component when a picker click handler is given.
 */
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System;
using System.Collections.Generic;

namespace Mimerex.WebApp.TagHelpers.Inputs
{
    /// <summary>
    /// The tag is written without an end tag, so it can have no child content from markup. The only
    /// child is the picker button that this class adds itself.
    /// </summary>
    [HtmlTargetElement("mimerex-suggestbox", TagStructure = TagStructure.WithoutEndTag)]
    public class SuggestBox : MimerexInputTagHelperBase
    {
        /// <summary>
        /// The factory is injected through the constructor, and a URL helper is built from it on
        /// each render.
        /// </summary>
        private readonly IUrlHelperFactory _urlHelperFactory;

        /// <summary>
        /// The delimiter, min-length and type-delay values have fixed defaults and are always
        /// emitted, whatever preset is chosen.
        /// </summary>
        [HtmlAttributeName("value-delimiter")]
        public string ValueDelimiter { get; set; } = ",";

        [HtmlAttributeName("min-length")]
        public int MinLength { get; set; } = 1;

        [HtmlAttributeName("type-delay")]
        public int TypeDelay { get; set; } = 400;        

        public SuggestBox(IUrlHelperFactory urlHelperFactory)
        {
            _urlHelperFactory = urlHelperFactory;
        }

        // ── Attributes ──

        [HtmlAttributeName("preset")]
        public SuggestBoxPreset Preset { get; set; }

        /// <summary>
        /// An explicit source-url wins even when it is an empty string, because only null falls
        /// through to the preset.
        /// </summary>
        [HtmlAttributeName("source-url")]
        public string SourceUrl { get; set; }

        [HtmlAttributeName("render-mode")]
        public string RenderMode { get; set; }

        [HtmlAttributeName("max-selection")]
        public int? MaxSelection { get; set; }

        [HtmlAttributeName("placeholder")]
        public string Placeholder { get; set; }

        [HtmlAttributeName("query-params")]
        public string QueryParams { get; set; }

        [HtmlAttributeName("allow-free-text")]
        public bool AllowFreeText { get; set; }

        [HtmlAttributeName("inline-text")]
        public bool InlineText { get; set; }

        /// <summary>
        /// The nullable booleans and the nullable max-selection let an explicit false or number
        /// override a preset. Leaving them null means "use the preset or the fallback".
        /// </summary>
        [HtmlAttributeName("show-on-click")]
        public bool? ShowOnClick { get; set; }

        [HtmlAttributeName("auto-refresh-value")]
        public string AutoRefreshValue { get; set; }

        [HtmlAttributeName("new-entity-function")]
        public string NewEntityFunction { get; set; }

        [HtmlAttributeName("new-entity-label")]
        public string NewEntityLabel { get; set; }

        [HtmlAttributeName("edit-entity-function")]
        public string EditEntityFunction { get; set; }

        [HtmlAttributeName("edit-entity-label")]
        public string EditEntityLabel { get; set; }

        [HtmlAttributeName("value-property")]
        public string ValueProperty { get; set; }

        [HtmlAttributeName("display-property")]
        public string DisplayProperty { get; set; }

        [HtmlAttributeName("selection-property")]
        public string SelectionProperty { get; set; }

        [HtmlAttributeName("list-mode")]
        public bool? ListMode { get; set; }

        [HtmlAttributeName("list-heading")]
        public string ListHeading { get; set; }

        [HtmlAttributeName("initial-items")]
        public string InitialItems { get; set; }

        [HtmlAttributeName("picker-onclick")]
        public string PickerOnClick { get; set; }

        [HtmlAttributeName("picker-label")]
        public string PickerLabel { get; set; }

        // ── Build ──

        protected override IHtmlContent BuildInput()
        {
            // A null model or missing For binding gives an empty value attribute.
            var value = For?.Model?.ToString() ?? string.Empty;

            // With preset none, or a preset that is not in the table, defaults is null and every
            // setting falls back to its built-in value.
            var defaults = Preset != SuggestBoxPreset.none ? _presets.GetValueOrDefault(Preset) : null;

            var urlHelper = _urlHelperFactory.GetUrlHelper(ViewContext);

            // When neither SourceUrl nor a preset action is given, or Action cannot resolve a URL,
            // source-url is emitted as an empty string.
            var sourceUrl = SourceUrl ?? (defaults?.SourceAction != null
                ? urlHelper.Action(defaults.SourceAction, defaults.SourceController) ?? string.Empty
                : string.Empty);

            // Example: preset person with no overriding attributes gives render mode avatar, max
            // selection 1, show-on-click true, list mode false, and Id and Name properties.
            var renderMode = RenderMode ?? defaults?.RenderMode ?? "text";
            var maxSelection = MaxSelection ?? defaults?.MaxSelection ?? 1;
            var showOnClick = ShowOnClick ?? defaults?.ShowOnClick ?? true;
            var listMode = ListMode ?? defaults?.ListMode ?? false;
            // Every preset record supplies ValueProperty and DisplayProperty, defaulting to Id and
            // Name. The fallbacks here only matter when no preset applies.
            var valueProperty = ValueProperty ?? defaults?.ValueProperty ?? "Id";
            var displayProperty = DisplayProperty ?? defaults?.DisplayProperty ?? "Name";
            // The heading defaults to the model's display name, then its property name. Without a
            // For binding it stays null and no list-heading is written.
            var listHeading = ListHeading ?? For?.Metadata.DisplayName ?? For?.Metadata.PropertyName;

            var tag = new TagBuilder("mimerex-suggest-component");
            ApplyCommonInputAttributes(tag);
            tag.MergeAttribute("value", value);
            tag.MergeAttribute("source-url", sourceUrl);
            tag.MergeAttribute("render-mode", renderMode);
            tag.MergeAttribute("max-selection", maxSelection.ToString());
            tag.MergeAttribute("value-property", valueProperty);
            tag.MergeAttribute("display-property", displayProperty);
            tag.MergeAttribute("value-delimiter", ValueDelimiter);
            tag.MergeAttribute("min-length", MinLength.ToString());
            tag.MergeAttribute("type-delay", TypeDelay.ToString());
            // This check is for null only, so an empty selection-property is still emitted. The
            // optional attributes below skip empty strings as well.
            if (SelectionProperty != null)
                tag.MergeAttribute("selection-property", SelectionProperty);

            if (!string.IsNullOrEmpty(Placeholder))
                tag.MergeAttribute("placeholder", Placeholder);
            if (!string.IsNullOrEmpty(QueryParams))
                tag.MergeAttribute("query-params", QueryParams);
            if (!string.IsNullOrEmpty(AutoRefreshValue))
                tag.MergeAttribute("auto-refresh-value", AutoRefreshValue);
            if (!string.IsNullOrEmpty(NewEntityFunction))
                tag.MergeAttribute("new-entity-function", NewEntityFunction);
            if (!string.IsNullOrEmpty(NewEntityLabel))
                tag.MergeAttribute("new-entity-label", NewEntityLabel);
            if (!string.IsNullOrEmpty(EditEntityFunction))
                tag.MergeAttribute("edit-entity-function", EditEntityFunction);
            if (!string.IsNullOrEmpty(EditEntityLabel))
                tag.MergeAttribute("edit-entity-label", EditEntityLabel);

            // These switches are presence-only attributes. Leaving one out is how false is
            // expressed.
            if (listMode)
                tag.Attributes["list-mode"] = "";
            if (!string.IsNullOrEmpty(listHeading))
                tag.MergeAttribute("list-heading", listHeading);
            if (!string.IsNullOrEmpty(InitialItems))
                tag.MergeAttribute("initial-items", InitialItems);
            if (AllowFreeText)
                tag.Attributes["allow-free-text"] = "";
            if (InlineText)
                tag.Attributes["inline-text"] = "";
            // Show-on-click resolves to true unless it is set to false on the tag or by a preset,
            // as with the objects preset.
            if (showOnClick)
                tag.Attributes["show-on-click"] = "";            

            // The picker button is added only when a click handler is given. Its aria-label is set
            // only when PickerLabel is also non-empty.
            if (!string.IsNullOrEmpty(PickerOnClick))
            {
                var picker = new TagBuilder("fluent-button");
                // The slot name places the button in the component's picker slot, not in its
                // default content.
                picker.MergeAttribute("slot", "picker");
                picker.Attributes["icon-only"] = "";
                picker.MergeAttribute("onclick", PickerOnClick);
                if (!string.IsNullOrEmpty(PickerLabel))
                    picker.MergeAttribute("aria-label", PickerLabel);

                var icon = new TagBuilder("span");
                icon.AddCssClass("icon-ic_fluent_more_horizontal_20_regular");
                picker.InnerHtml.AppendHtml(icon);

                tag.InnerHtml.AppendHtml(picker);
            }

            return tag;
        }

        /// <summary>
        /// Built once and shared by all instances, so it must not be changed at runtime. The
        /// objects and members presets pass -1 as max selection and switch on list mode.
        /// </summary>
        private static readonly Dictionary<SuggestBoxPreset, SuggestPresetDef> _presets = new()
        {
            [SuggestBoxPreset.person] = new SuggestPresetDef(
                SourceAction: "Suggest", SourceController: "Person",
                RenderMode: "avatar", MaxSelection: 1, ShowOnClick: true),
            [SuggestBoxPreset.section] = new SuggestPresetDef(
                SourceAction: "Suggest", SourceController: "Section",
                RenderMode: "section", MaxSelection: 1, ShowOnClick: true,
                ValueProperty: "iHdSectionId", DisplayProperty: "LocalizedSection"),
            [SuggestBoxPreset.@object] = new SuggestPresetDef(
                SourceAction: "SuggestDevice", SourceController: "Search",
                RenderMode: "asset", MaxSelection: 1, ShowOnClick: true),
            [SuggestBoxPreset.group] = new SuggestPresetDef(
                SourceAction: "SuggestGroup", SourceController: "Group",
                RenderMode: "text", MaxSelection: 1, ShowOnClick: true),
            [SuggestBoxPreset.account] = new SuggestPresetDef(
                SourceAction: "Suggest", SourceController: "Account",
                RenderMode: "text", MaxSelection: 1, ShowOnClick: true),
            [SuggestBoxPreset.objects] = new SuggestPresetDef(
                SourceAction: "SuggestDevice", SourceController: "Search",
                RenderMode: "asset", MaxSelection: -1, ShowOnClick: false, ListMode: true),
            [SuggestBoxPreset.members] = new SuggestPresetDef(
                SourceAction: "SuggestMember", SourceController: "Section",
                RenderMode: "avatar", MaxSelection: -1, ShowOnClick: true, ListMode: true),
        };

        /// <summary>
        /// Positional record for one preset. ListMode, ValueProperty and DisplayProperty have
        /// defaults, so most entries set only the first five fields.
        /// </summary>
        private sealed record SuggestPresetDef(
            string SourceAction,
            string SourceController,
            string RenderMode,
            int MaxSelection,
            bool ShowOnClick,
            bool ListMode = false,
            string ValueProperty = "Id",
            string DisplayProperty = "Name");
    }
}
