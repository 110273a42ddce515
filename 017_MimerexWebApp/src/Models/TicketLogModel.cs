/*
 * Carries one page of a ticket's log to its view. It holds the entries, the Start and Next
 * positions, a search flag, notification group info keyed by integer, tail info and the event read
 * delay.
 */
using System.Collections.Generic;

using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Settings;
using Mimerex.WebApp.Models.SD.Act;

namespace Mimerex.WebApp.Models
{
    public class TicketLogModel
    {
        /// <summary>
        /// Static page size of 20, shared by every instance.
        /// </summary>
        public static readonly int LogPageSize = 20;

        public TicketDetailsModel Ticket { get; set; }
        public IEnumerable<object> Log { get; set; }
        public int Next { get; set; }
        public int Start { get; set; }
        public bool IsSearch { get; set; }

        /// <summary>
        /// Recomputed on each read from the currently selected theme.
        /// </summary>
        public bool DarkMode { get => ThemeColor.GetSelectedTheme() == ThemeColor.ThemeId.Dark; }

        public Dictionary<int, TicketLogNotificationGroupInfo> NotificationGroupInfo { get; set; }

        public int EventReadTimeDelaySeconds { get; set; }
        public TicketLogTailInfo TailInfo { get; set; }
    }
}
