using System.Collections.Generic;

namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// SLAs are the same SLA when their ids are equal.
    /// </summary>
    public class tSlaEqualityComparer : IEqualityComparer<Database.tSla>
    {
        public bool Equals(Database.tSla x, Database.tSla y)
        {
            if (x == null && y == null)
                return true;
            if (x == null || y == null)
                return false;

            return x.iSlaId == y.iSlaId;
        }

        public int GetHashCode(Database.tSla obj)
        {
            if (obj == null)
                throw new System.ArgumentNullException(nameof(obj));

            return obj.iSlaId.GetHashCode();
        }
    }
}
