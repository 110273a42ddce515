using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mimerex.WebApp.Models.Database;
using SE = Mimerex.WebApp.Resources.Localization;

namespace Mimerex.WebApp.Models.Admin.DataQueries.Examples;

/// <summary>
/// Predefined object log query with a localized name, description and SQL text. It is hidden, and
/// ShowItemsInTotal, the flag CountTotalItems reads, is off.
/// </summary>
public class ObjectLogExample : DataQuery
{
    public ObjectLogExample()
    {
        Name = SE.ObjectLogName;
        Description = SE.ObjectLogDescription;
        SqlQuery = SE.ObjectLogSqlScript;
        Hidden = true;
        ShowItemsInTotal = false;
    }
        
    public static Dictionary<ColumnTypes, string> ColumnAttributesForDefaultStateString(IEnumerable<ColumnTypes> columns)
    {
        Dictionary<ColumnTypes, String> columnAttributes = new Dictionary<ColumnTypes, string>();

        var specificColumn = columns.FirstOrDefault(c => c.Name == "Date" && c.DbType == SqlDbType.DateTime);
        if (specificColumn != null)
            columnAttributes[specificColumn] = "Filter=\"@today\"";

        return columnAttributes;
    }
}
