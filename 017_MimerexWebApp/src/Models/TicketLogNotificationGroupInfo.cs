/*
 * Tracks a notification group's latest time; Count starts at zero because the constructor only
 * sets Last.
 */
using System;
using Mimerex.WebApp.Models.Database;

namespace Mimerex.WebApp.Models
{
    public class TicketLogNotificationGroupInfo
    {
        public int Count { get; set; }
        public DateTime Last { get; set; }

        public TicketLogNotificationGroupInfo(DateTime last)
        {
            Last = last;
        }
    }
}
