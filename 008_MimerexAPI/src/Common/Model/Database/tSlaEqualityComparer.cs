/*
 * Lets sets, dictionaries and Distinct treat two tSla rows as the same when their iSlaId matches,
 * whatever their other columns hold.
 */
#region Using

using System.Collections.Generic;

#endregion Using

namespace Mimerex.API.Common.Model.Database
{
    public class tSlaEqualityComparer : IEqualityComparer<tSla>
    {
        #region IEqualityComparer<tSla> Members

        public bool Equals(tSla c1, tSla c2)
        {
            return c1.iSlaId == c2.iSlaId;
        }

        public int GetHashCode(tSla obj)
        {
            // Hashes only the id Equals compares, so rows with equal ids always share a hash code.
            return obj.iSlaId.GetHashCode();
        }

        #endregion IEqualityComparer<tSla> Members
    }
}
