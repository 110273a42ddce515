/*
 * Compares Rebex mail addresses by their address text, ignoring case under the invariant culture,
 * through one shared instance.
 */
using Rebex.Mime.Headers;
using System.Collections.Generic;

namespace Mimerex.API.Utils
{
    class MailComparator : IEqualityComparer<MailAddress>
    {
        private static MailComparator Instance;

        private MailComparator() { }

        public static MailComparator GetInstance()
        {
            if (Instance == null)
                Instance = new MailComparator();
            return Instance;
        }

        #region IEqualityComparer Members

        public bool Equals(MailAddress x, MailAddress y)
        {
            // A null on either side never matches, not even two nulls.
            return x is not null && y is not null && x.Address.Equals(y.Address,System.StringComparison.InvariantCultureIgnoreCase);
        }

        public int GetHashCode(MailAddress obj)
        {
            // Hashing uses the same comparer as Equals, so equal addresses share a hash; a null
            // address hashes to 0.
            if (obj is null || obj.Address == null)
                return 0;
            return System.StringComparer.InvariantCultureIgnoreCase.GetHashCode(obj.Address);
        }

        #endregion
    }
}
