using Microsoft.AspNetCore.Razor.TagHelpers;
using System.Net;
using r = Mimerex.WebApp.Resources.Localization;

namespace Mimerex.WebApp.TagHelpers.Badges
{
	/// <summary>
	/// Base Taghelper for badges according to the specification:
	/// https://fluentui.azurewebsites.net/components/badge?tab=code
	/// </summary>
	[HtmlTargetElement("mimerex-badge", TagStructure = TagStructure.NormalOrSelfClosing)]
	public class Badge : TagHelper
	{
		/// <summary>
		/// A friendly abstraction layer for Fluent UI's appearance, interaction mode, color, size, and highlighting properties.
		/// Allows colors, sizes, interaction, highlighting appearance to be specified effectively for a target intent environment.
		/// </summary>
		[HtmlAttributeName("intent")]
		public BadgeIntent Intent { get; set; }

		/// <summary>
		/// Sets the appearance of the control. Allowed values are accent, neutral, outline, and filled.
		/// </summary>
		[HtmlAttributeName("appearance")]
		public string? Appearance { get; set; }

		/// <summary>
		/// Sets the color scheme of the control. Allowed values are neutral, brand, success, warning and danger.
		/// </summary>
		[HtmlAttributeName("color")]
		public string? Color { get; set; }

		/// <summary>
		/// Sets the shape of the control. Allowed values are rounded and circular.
		/// </summary>
		[HtmlAttributeName("shape")]
		public string? Shape { get; set; }

		/// <summary>
		/// Sets the size of the control. Allowed values are tiny, extra-small, small, medium, large and extra-large.
		/// </summary>
		[HtmlAttributeName("size")]
		public string? Size { get; set; }

		/// <summary>
		/// An html title attribute that stores text for this badge shown primarily as a tooltip
		/// when user hovers over this badge.
		/// </summary>
		[HtmlAttributeName("title")]
		public string? Title { get; set; }

		/// <summary>
		/// When tooltip is allowed, this text is shown next to the tooltip header for example
		/// to implement tooltip alongside the color and intent legend.
		/// </summary>
		[HtmlAttributeName("tooltip-label")]
		public string? TooltipLabel { get; set; }

		/// <summary>
		/// Decide if tooltip will be rendered on hover.
		/// </summary>
		[HtmlAttributeName("show-tooltip")]
		public bool ShowTooltip { get; set; } = true;

		/// <summary>
		/// Sets the disabled state of the control.
		/// </summary>
		[HtmlAttributeName("disabled")]
		public bool Disabled { get; set; }

		/// <summary>
		/// Optional HTML class attribute for the rendered badge.
		/// Keep in mind, that there are some predefined CSS classes such as the
		/// <code>priority</code> and <code>status</code> styling for styling.
		/// </summary>
		[HtmlAttributeName("class")]
		public string? Class { get; set; }

		/// <summary>
		/// Only the detailTab intent gets its own defaults; every other intent falls back to the
		/// brand colour at medium size. Explicit attributes still win over these defaults in
		/// RenderBadge.
		/// </summary>
		public override void Process(TagHelperContext context, TagHelperOutput output)
		{
			(var appearance, var color, var shape, var size) = Intent switch
			{
				BadgeIntent.detailTab => (
					defaultAppearance: "filled",
					defaultColor: "informative",
					defaultShape: "circular",
					defaultSize: "small"),
				_ => (
					defaultAppearance: "filled",
					defaultColor: "brand",
					defaultShape: "circular",
					defaultSize: "medium")
			};

			RenderBadge(output, appearance, color, shape, size);
		}

		protected void RenderBadge(
			TagHelperOutput output,
			string? defaultAppearance,
			string? defaultColor,
			string? defaultShape,
			string? defaultSize,
			string? icon = null,
			string? cssClassName = null)
		{
			// Forces an explicit end tag, since a self-closing custom element would not hold the
			// icon slot content.
			output.TagName = "fluent-badge";
			output.TagMode = TagMode.StartTagAndEndTag;
			// Each attribute set on the tag wins over the default passed in by the caller; a null
			// default with no attribute gives an empty attribute value.
			output.Attributes.SetAttribute("appearance", Appearance ?? defaultAppearance);
			output.Attributes.SetAttribute("color", Color ?? defaultColor);
			output.Attributes.SetAttribute("shape", Shape ?? defaultShape);
			output.Attributes.SetAttribute("size", Size ?? defaultSize);
			// The tooltip appears only when there is non-blank Title text and ShowTooltip is on;
			// either one missing means no id and no tooltip markup.
			if (!string.IsNullOrWhiteSpace(Title) && ShowTooltip)
			{
				// A fresh GUID keeps the anchor id unique when many badges share a page. With a
				// null cssClassName the id starts with "-tooltip-".
				var htmlId = $"{cssClassName}-tooltip-{Guid.NewGuid():N}";
				output.Attributes.SetAttribute("id", htmlId);

				(string textSize, string textWeight) = TextIntentHelper.GetAttributes(TextIntent.small);

				// The label and title are HTML-encoded because they are written straight into raw
				// HTML in PostElement.
				var titleHtml = !string.IsNullOrWhiteSpace(TooltipLabel) ?
					$"<fluent-text slot=\"title\" size=\"{textSize}\" weight=\"{textWeight}\">{WebUtility.HtmlEncode(TooltipLabel)}</fluent-text>" :
					string.Empty;

				// The tooltip goes after the badge element, not inside it, and points back at the
				// badge through the anchor id.
				output.PostElement.SetHtmlContent(
					$"<mimerex-tooltip anchor=\"{htmlId}\" positioning=\"above\">" +
					titleHtml +
					$"<fluent-text slot=\"content\" size=\"{textSize}\" weight=\"{textWeight}\" class=\"fluent-badge__tooltip\">{WebUtility.HtmlEncode(Title)}</fluent-text>" +
					"</mimerex-tooltip>");
			}

			if (Disabled)
			{
				output.Attributes.SetAttribute("disabled", "true");
				output.Attributes.SetAttribute("aria-disabled", "true");
			}

			var classes = new List<string>();

			// The subclass class name comes first and the caller's Class second, joined by one
			// space, for example "mimerex-priority my-extra".
			if (!string.IsNullOrWhiteSpace(cssClassName))
				classes.Add(cssClassName);

			if (!string.IsNullOrWhiteSpace(Class))
				classes.Add(Class);

			if (classes.Count > 0)
				output.Attributes.SetAttribute("class", string.Join(" ", classes));

			// The icon name is added to the icon_ic_fluent_ CSS class prefix and goes into the
			// badge's start slot.
			if (!string.IsNullOrWhiteSpace(icon))
				output.PreContent.SetHtmlContent($"<div slot=\"start\" class=\"fluent-badge__chip-icon icon-ic_fluent_{icon}\"></div>");
		}
	}
}
