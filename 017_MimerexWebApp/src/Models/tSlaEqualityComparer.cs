using System.Collections.Generic;

namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// 017's SLAs compared as 008's tSlaEqualityComparer compares its own: by iSlaId alone.
    /// </summary>
    public class tSlaEqualityComparer : IEqualityComparer<Database.tSla>
    {
        public bool Equals(Database.tSla c1, Database.tSla c2)
        {
            return c1.iSlaId == c2.iSlaId;
        }

        public int GetHashCode(Database.tSla obj)
        {
            return obj.iSlaId.GetHashCode();
        }
    }
}
