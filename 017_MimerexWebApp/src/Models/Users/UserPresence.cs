/*
 * Turns a Microsoft Graph Presence into the values a presence badge needs: size, colour,
 * appearance, tooltip text and CSS class. The two-argument constructor parses the Graph activity
 * and availability strings into enums and sets Show to true. The parameterless one leaves Show
 * false for users without presence data. The computed properties all read Availability, and
 * ClassName also reads Activity. AvatarSize must be set before BadgeSize is read.
 */
using Mimerex.WebApp.Service.SD;
using Microsoft.Graph.Models;
using System;

namespace Mimerex.WebApp.Models.Users
{
	public class UserPresence
	{
		public bool Show { get; set; }
		public string Id { get; set; }
		public int AvatarSize { get; set; }
		public PresenceAvailability Availability { get; set; }
		public Activity Activity { get; set; }

		public UserPresence()
		{
			Show = false;
		}

		public UserPresence(string azureObjectId, Presence presence)
		{
			Id = azureObjectId;
			// The parse ignores case. A string that matches no member leaves Activity at its
			// default, and the same holds for Availability below.
			if (Enum.TryParse<Activity>(presence.Activity, true, out var activity))
			{
				Activity = activity;
			}
			if (Enum.TryParse<PresenceAvailability>(presence.Availability, true, out var availability))
			{
				Availability = availability;
			}
			Show = true;
		}

		public UserPresence GetPresenceForUser(string azureObjectId)
		{
			// A new service is created on each call; no service is cached on the instance.
			var svc = new UserPresenceService();
			var presence = svc.GetUserPresence(azureObjectId);
			// A null lookup becomes a hidden presence (Show false) rather than null, so views can
			// read the result without a null check.
			return presence ?? new UserPresence();
		}

		/// <summary>
		/// Thresholds are checked from largest to smallest: 100 gives "medium" and 40 gives
		/// "extra-small". Zero or a negative size falls through to "extra-small", not "tiny".
		/// </summary>
		public string BadgeSize => AvatarSize switch
		{
			>= 120 => "large",
			>= 96 => "medium",
			>= 56 => "small",
			>= 28 => "extra-small",
			> 0 => "tiny",
			_ => "extra-small"
		};

		public string BadgeColor => Availability switch
		{
			PresenceAvailability.Available or PresenceAvailability.AvailableIdle => "success",
			PresenceAvailability.Away or PresenceAvailability.BeRightBack => "warning",
			PresenceAvailability.Busy => "important",
			PresenceAvailability.BusyIdle => "severe",
			PresenceAvailability.DoNotDisturb => "danger",
			PresenceAvailability.Offline => "informative",
			PresenceAvailability.PresenceUnknown => "informative",
			_ => "informative"
		};

		public string BadgeAppearance => Availability switch
		{
			PresenceAvailability.Offline => "outline",
			PresenceAvailability.PresenceUnknown => "outline",
			_ => "filled"
		};

		public string Title => Availability switch
		{
			PresenceAvailability.Available => Resources.Localization.Available,
			PresenceAvailability.AvailableIdle => Resources.Localization.AvailableIdle,
			PresenceAvailability.Away => Resources.Localization.Away,
			PresenceAvailability.BeRightBack => Resources.Localization.BeRightBack,
			PresenceAvailability.Busy => Resources.Localization.Busy,
			PresenceAvailability.BusyIdle => Resources.Localization.BusyIdle,
			PresenceAvailability.DoNotDisturb => Resources.Localization.DoNotDisturb,
			PresenceAvailability.Offline => Resources.Localization.Offline,
			PresenceAvailability.PresenceUnknown => Resources.Localization.PresenceUnknown,
			_ => String.Empty
		};

		/// <summary>
		/// Out-of-office users get their own classes: Available becomes "online-oof" and Busy
		/// becomes "busy-oof". Away, BeRightBack and every other availability fall to the plain
		/// "oof".
		/// </summary>
		public string ClassName =>
			Activity == Activity.OutOfOffice ?
				Availability switch
				{
					PresenceAvailability.Available or PresenceAvailability.AvailableIdle => "online-oof",
					PresenceAvailability.Busy or PresenceAvailability.BusyIdle => "busy-oof",
					PresenceAvailability.DoNotDisturb => "oof",
					PresenceAvailability.Offline => "oof",
					PresenceAvailability.PresenceUnknown => "oof",
					_ => "oof"
				} :
				Availability switch
				{
					PresenceAvailability.Available or PresenceAvailability.AvailableIdle => "available",
					PresenceAvailability.Away or PresenceAvailability.BeRightBack => "away",
					PresenceAvailability.Busy or PresenceAvailability.BusyIdle => "busy",
					PresenceAvailability.DoNotDisturb => "do-not-disturb",
					PresenceAvailability.Offline => "offline",
					PresenceAvailability.PresenceUnknown => "unknown",
					_ => "unknown"
				};
	}
}
