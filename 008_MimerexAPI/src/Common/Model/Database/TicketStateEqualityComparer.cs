/*
 * Compares TicketState objects only by their _TicketState value, so set operations and hashing
 * treat states with equal values as one.
 */
using System.Collections.Generic;

namespace Mimerex.API.Common.Model.Database
{
    public class TicketStateEqualityComparer : IEqualityComparer<TicketState>
    {
        public bool Equals(TicketState c1, TicketState c2)
        {
            return c1._TicketState == c2._TicketState;
        }
        public int GetHashCode(TicketState obj)
        {
            // A null _TicketState hashes to 0, keeping nulls consistent with Equals.
            return obj._TicketState != null ? obj._TicketState.GetHashCode() : 0;
        }
    }
}
