using r = Mimerex.WebApp.Resources.Localization;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System.Net;

namespace Mimerex.WebApp.TagHelpers.Badges
{
	/// <summary>
	/// Badge Taghelper of status type accordig the specification:
	/// https://fluentui.azurewebsites.net/components/badge?tab=code
	/// They have a defined intent, color and tooltip format.
	/// Tooltip is rendered from given value between the begining and 
	/// ending HTML tag. See the <see cref="Badge.RenderBadge(TagHelperOutput, string?, string?, string?, string?, string?, string?)"/>
	/// for more tooltip details.
	/// </summary>
	[HtmlTargetElement("mimerex-ticket-status", TagStructure = TagStructure.NormalOrSelfClosing)]
	public class TicketStatus : Badge
	{
		/// <summary>
		/// Sets the styling class order of ticket's status.
		/// </summary>
		[HtmlAttributeName("status-order")]
		public int StatusOrder { get; set; }

		/// <summary>
		/// Sets a 'Pause SLA' state which changes the default icon
		/// </summary>
		[HtmlAttributeName("pause-sla")]
		public bool PauseSla { get; set; }

		/// <summary>
		/// Sets an 'Approval' state which changes the default icon
		/// </summary>
		[HtmlAttributeName("is-approval-state")]
		public bool IsApprovalState { get; set; }

		/// <summary>
		/// These values are internal style keys. Raw status orders are turned into them by
		/// MapStatusOrder.
		/// </summary>
		public enum TicketStatusOrder
		{
			New = 1,
			Open = 2,
			Resolved = 3,
			Closed = 4,
			Unusual = 5
		}

		public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
		{
			// The raw order number is turned into a style group before the icon and colour are
			// chosen.
			TicketStatusOrder statusOrder = MapStatusOrder(StatusOrder);

			(string defaultIcon, string defaultColor, string defaultAppearance) = statusOrder switch
			{
				TicketStatusOrder.New => (
					defaultIcon: "new_20_regular",
					defaultColor: "brand",
					defaultAppearance: "tint"),
				TicketStatusOrder.Open => (
					defaultIcon: "circle_half_fill_20_regular",
					defaultColor: "success",
					defaultAppearance: "tint"),
				TicketStatusOrder.Resolved => (
					defaultIcon: "checkmark_circle_20_regular",
					defaultColor: "informative",
					defaultAppearance: "tint"),
				TicketStatusOrder.Closed => (
					defaultIcon: "checkmark_circle_20_regular",
					defaultColor: "informative",
					defaultAppearance: "filled"),
				TicketStatusOrder.Unusual => (
					defaultIcon: "circle_half_fill_20_regular",
					defaultColor: "subtle",
					defaultAppearance: "tint"),
				_ =>
					(defaultIcon: "circle_half_fill_20_regular",
					defaultColor: "brand",
					defaultAppearance: "tint")
			};

			(string resolvedIcon, string resolvedColor, string resolvedAppearance) = GetSpecificInfoOverride(defaultIcon, defaultColor, defaultAppearance);

			// The text between the tags becomes the tooltip, and any title or tooltip-label
			// attribute is overwritten.
			var content = await output.GetChildContentAsync();
			string tooltipText = WebUtility.HtmlDecode(content.GetContent().Trim());
			TooltipLabel = r.Status;
			Title = tooltipText;

			RenderBadge(
				output: output,
				defaultAppearance: resolvedAppearance,
				defaultColor: resolvedColor,
				defaultShape: "circular",
				defaultSize: "medium",
				icon: resolvedIcon,
				cssClassName: "mimerex-ticket-status");
		}

		/// <summary>
		/// Only the exact values 1, 1000 and 2000 map to their own groups. Anything above 2000 is
		/// Unusual, and every other value, including 0 and negatives, is Open. For example, 500
		/// gives Open and 2001 gives Unusual.
		/// </summary>
		private static TicketStatusOrder MapStatusOrder(int order)
		{
			return order switch
			{
				1 => TicketStatusOrder.New,
				1000 => TicketStatusOrder.Resolved,
				2000 => TicketStatusOrder.Closed,
				> 2000 => TicketStatusOrder.Unusual,
				_ => TicketStatusOrder.Open
			};
		}

		private (string icon, string color, string appearance) GetSpecificInfoOverride(string baseIcon, string baseColor, string baseAppearance)
		{
			// PauseSla is checked before IsApprovalState, so when both are set the pause look
			// wins.
			if (PauseSla)
				return ("pause_20_regular", "severe", "tint");

			if (IsApprovalState)
				return ("thumb_like_dislike_20_regular", "warning", "tint");

			return (baseIcon, baseColor, baseAppearance);
		}
	}
}
