/*
 * Compares tColumn instances by value, so that sets, dictionaries and Distinct treat columns with
 * the same id, column name and table name as one entry.
 */
using System.Collections.Generic;

namespace Mimerex.API.Common.Model.Database
{
    public class tColumnComparer : IEqualityComparer<tColumn>
    {
        public bool Equals(tColumn x, tColumn y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            return x.iColumnId == y.iColumnId &&
                   x.sColumn == y.sColumn &&
                   x.sTable == y.sTable;
        }

        public int GetHashCode(tColumn column)
        {
            if (column == null)
            {
                return 0;
            }

            int hashColumnName = column.sColumn == null ? 0 : column.sColumn.GetHashCode();
            int hashExternTable = column.sTable == null ? 0 : column.sTable.GetHashCode();
            int hashCode = column.iColumnId.GetHashCode();

            // XOR of the three part hashes agrees with Equals, because equal columns produce equal
            // parts; a null name adds 0.
            return hashColumnName ^ hashCode ^ hashExternTable;
        }
    }
}
