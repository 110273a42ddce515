/*
 * Extends a localized column view row with a system flag and two checks that recognize the ticket
 * deadline column and the ticket objects column by table and column name. The comparer treats two
 * models as equal when their iColumnId values match, so Distinct or a HashSet keeps one entry per
 * column.
 */
using Mimerex.API.Common.Model.Database;
using System.Collections.Generic;

namespace Mimerex.API.SD.Model
{
    public class StateRequiredColumnModel : vColumnLoc
    {
        public bool IsSystem { get; set; }

        public bool IsDeadline
        {
            get
            {
                return this.sTable == "tHdTicket" && this.sColumn == "dHdTicketDeadline";
            }
        }

        public bool AreObjects
        {
            get
            {
                return this.sTable == "tHdTicket" && this.sColumn == "Objects";
            }
        }

        public override string ToString()
        {
            // Wraps the localized title in double quotes, so a title Deadline comes out as
            // "Deadline" with the quote marks included.
            return $"\"{LocalizedTitle}\"";
        }
    }

    public class StateRequiredColumnEqualityComparer : IEqualityComparer<StateRequiredColumnModel>
    {
        public bool Equals(StateRequiredColumnModel x, StateRequiredColumnModel y)
        {
            if (x == null && y == null)
                return true;
            if (x == null || y == null)
                return false;
            if (x.iColumnId == y.iColumnId)
                return true;

            return false;
        }

        public int GetHashCode(StateRequiredColumnModel obj)
        {
            if (obj == null)
                throw new System.ArgumentNullException(nameof(obj));

            return obj.iColumnId.GetHashCode();
        }
    }
}
