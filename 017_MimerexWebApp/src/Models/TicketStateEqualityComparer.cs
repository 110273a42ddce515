using System.Collections.Generic;

namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// Ticket states are the same state when their ids are equal.
    /// </summary>
    public class TicketStateEqualityComparer : IEqualityComparer<Database.TicketState>
    {
        public bool Equals(Database.TicketState x, Database.TicketState y)
        {
            if (x == null && y == null)
                return true;
            if (x == null || y == null)
                return false;

            return x.id == y.id;
        }

        public int GetHashCode(Database.TicketState obj)
        {
            if (obj == null)
                throw new System.ArgumentNullException(nameof(obj));

            return obj.id.GetHashCode();
        }
    }
}
