using Mimerex.WebApp.Infrastructure;
using Microsoft.AspNetCore.Http;

namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// Paging state for ticket activity, so that all unread activities can be shown even past one
    /// page.
    /// </summary>
    public class UnreadPaginationParams
    {
        public bool ShowAllUnread { get; set; }
        public int LastUnreadActPos { get; set; }

        /// <summary>
        /// Missing or empty parameters keep their defaults, false and 0; a value present but
        /// malformed makes Parse throw.
        /// </summary>
        public static UnreadPaginationParams LoadFromContext(HttpContext ctx)
        {
            var o = new UnreadPaginationParams();

            if (!string.IsNullOrEmpty(ctx.GetParam("ShowAllUnread")))
            {
                o.ShowAllUnread = bool.Parse(ctx.GetParam("ShowAllUnread"));
            }

            if (!string.IsNullOrEmpty(ctx.GetParam("LastUnreadActPos")))
            {
                o.LastUnreadActPos = int.Parse(ctx.GetParam("LastUnreadActPos"));
            }

            return o;
        }

        /// <summary>
        /// Returns null for no row limit. With LastUnreadActPos 30 and start 1 it asks for 30 rows,
        /// and with no unread position it asks for one log page.
        /// </summary>
        public int? CalculateTop(bool showAll, int start)
        {
            if (showAll)
            {
                return null;
            }

            if (LastUnreadActPos != 0)
            {
                //If we want show all unread activities we must always receive them, even if returned count exceeds TicketLogModel.LogPageSize
                return LastUnreadActPos - start + 1;
            }

            return TicketLogModel.LogPageSize;
        }
        
        public bool ShouldBreakPagination(bool showAll, int returned)
        {
            //If we are only receving set count of activities (i.e. showAll == false) then we want to break a pagination
            //if all Log page size rows are returned (as this behaviour is equal to PageSize=0)
            if (returned == TicketLogModel.LogPageSize && !showAll && !ShowAllUnread)
            {
                return true;
            }

            //If we want show all unread activities we must always receive them, even if returned count exceeds TicketLogModel.LogPageSize
            //Therefore we should always count how many rows are returned with one query execution
            if (ShowAllUnread)
            {
                // Stops once the rows returned equal the unread position minus one page size.
                if (returned == (LastUnreadActPos - TicketLogModel.LogPageSize))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
