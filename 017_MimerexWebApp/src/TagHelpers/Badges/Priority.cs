using r = Mimerex.WebApp.Resources.Localization;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System.ComponentModel.DataAnnotations;
using System.Net;

namespace Mimerex.WebApp.TagHelpers.Badges
{
	/// <summary>
	/// Badge Taghelper of priority type accordig the specification:
	/// https://fluentui.azurewebsites.net/components/badge?tab=code
	/// They have a defined intent, color and tooltip format.
	/// Tooltip is rendered from given value between the begining and 
	/// ending HTML tag. See the <see cref="Badge.RenderBadge(TagHelperOutput, string?, string?, string?, string?, string?, string?)"/>
	/// for more tooltip details.
	/// </summary>
	[HtmlTargetElement("mimerex-priority", TagStructure = TagStructure.NormalOrSelfClosing)]
	public class Priority : Badge
	{
		/// <summary>
		/// Ordering of priority. This is stored as the <code>css</code> class.
		/// </summary>
		[HtmlAttributeName("priority")]
		public PriorityOrder PriorityOrder { get; set; }

		/// <summary>
		/// Unknown PriorityOrder values get the same look as Medium.
		/// </summary>
		public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
		{
			(string defaultIcon, string defaultColor, string defaultAppearance) = PriorityOrder switch
			{
				PriorityOrder.Planning => (
					defaultIcon: "clock_20_regular",
					defaultColor: "informative",
					defaultAppearance: "tint"),
				PriorityOrder.Low => (
					defaultIcon: "arrow_down_20_regular",
					defaultColor: "informative",
					defaultAppearance: "filled"),
				PriorityOrder.Medium => (
					defaultIcon: "textbox_align_middle_20_regular",
					defaultColor: "brand",
					defaultAppearance: "tint"),
				PriorityOrder.High => (
					defaultIcon: "arrow_up_20_regular",
					defaultColor: "danger",
					defaultAppearance: "tint"),
				PriorityOrder.Critical => (
					defaultIcon: "important_20_filled",
					defaultColor: "danger",
					defaultAppearance: "filled"),
				_ => (
					defaultIcon: "textbox_align_middle_20_regular",
					defaultColor: "brand",
					defaultAppearance: "tint")
			};

			// Reading the child content turns the text between the tags into the tooltip, so it is
			// not rendered inside the badge.
			var content = await output.GetChildContentAsync();
			// The content is decoded here because RenderBadge encodes it again, and decoding first
			// stops it from being encoded twice.
			string tooltipText = WebUtility.HtmlDecode(content.GetContent().Trim());
			// These assignments overwrite any title or tooltip-label attribute given on the tag.
			TooltipLabel = r.Priority;
			Title = tooltipText;
			RenderBadge(
				output: output,
				defaultAppearance: defaultAppearance,
				defaultColor: defaultColor,
				defaultShape: "circular",
				defaultSize: "medium",
				icon: defaultIcon,
				cssClassName: "mimerex-priority");
		}
	}
}
