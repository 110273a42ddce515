/*
 * Holds the resolved export properties. PropertyKind pairs a property id with its display name and
 * storage column name, and Properties is a list of them with lookup by id.
 */
using System;
using System.Collections.Generic;

namespace Mimerex.ExportUtil
{
	public class Properties : List<PropertyKind>
	{	
		public bool ContainsKey(int id)
		{
			foreach (PropertyKind p in this)
			{
				if (p.Id == id)
					return true;
			}
			return false;
		}

		public string GetAsSqlSelectNameList()
		{
			string str = "";
			foreach (PropertyKind p in this)
			{
				// Yields lines such as "   [@id]" and "   [price]", joined by commas, with the
				// trailing comma removed.
				str += "   [" + p.Name + "],\r\n";
			}
			str = str.TrimEnd(',', '\r', '\n');
			return str;
		}
	}
	public class PropertyKind
	{
		public int Id;
		public string Name;
		public string ColumnName;
		public PropertyKind(int id, string name, string columnName) { Id = id; Name = name; ColumnName = columnName; }
	}
}
