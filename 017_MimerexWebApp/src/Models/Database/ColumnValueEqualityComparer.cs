/*
 * Treats two ColumnValue instances as equal when they refer to the same table and column name,
 * ignoring their values, so sets and dictionaries keep one entry per column.
 */
using System.Collections.Generic;

namespace Mimerex.WebApp.Models.Database
{
	public class ColumnValueEqualityComparer : IEqualityComparer<ColumnValue>
	{
		public bool Equals(ColumnValue c1, ColumnValue c2)
		{
			return c1.Column.sTable == c2.Column.sTable && c1.Column.sColumn == c2.Column.sColumn;
		}

		public int GetHashCode(ColumnValue obj)
		{
			// Both names feed the hash, as in Equals. A missing Column or name is skipped, so an
			// instance with no Column hashes to 7.
			int hash = 7;
			if (obj.Column != null)
			{
				if (obj.Column.sTable != null)
					hash = (hash * 23) + obj.Column.sTable.GetHashCode();
				if (obj.Column.sColumn != null)
					hash = (hash * 23) + obj.Column.sColumn.GetHashCode();
			}
			return hash;
		}
	}
}
