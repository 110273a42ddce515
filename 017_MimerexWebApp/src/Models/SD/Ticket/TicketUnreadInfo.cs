/*
 * Ticket unread state with the position of the last unread act.
 */
using System.Web;

namespace Mimerex.WebApp.Models.SD.Ticket
{
    public class TicketUnreadInfo
    {
        public int LastUnreadActPosition { get; set; }
        public bool TicketUnread { get; set; }
    }
}
