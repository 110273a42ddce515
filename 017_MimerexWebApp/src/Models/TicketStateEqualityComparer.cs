using System.Collections.Generic;

namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// 017's ticket states compared as 008's TicketStateEqualityComparer compares its own: two
    /// states are equal when their _TicketState values match, so the same state of several ticket
    /// types counts as one.
    /// </summary>
    public class TicketStateEqualityComparer : IEqualityComparer<Database.TicketState>
    {
        public bool Equals(Database.TicketState c1, Database.TicketState c2)
        {
            return c1._TicketState == c2._TicketState;
        }

        public int GetHashCode(Database.TicketState obj)
        {
            return obj._TicketState != null ? obj._TicketState.GetHashCode() : 0;
        }
    }
}
