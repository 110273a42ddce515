/*
 * Predefined diagnostics log query with a localized name, description and SQL text. It is not
 * hidden and counts totals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mimerex.WebApp.Models.Database;
using SE = Mimerex.WebApp.Resources.Localization;

namespace Mimerex.WebApp.Models.Admin.DataQueries.Examples
{
    public class DiagnosticsLogExample : DataQuery
    {
        public DiagnosticsLogExample()
        {
            Name = SE.DiagnosticsLogName;
            Description = SE.DiagnosticsLogDescription;
            SqlQuery = SE.DiagnosticsLogSqlScript;
            Hidden = false;
            ShowItemsInTotal = true;
        }
        
        public static Dictionary<ColumnTypes, string> ColumnAttributesForDefaultStateString(IEnumerable<ColumnTypes> columns)
        {
            Dictionary<ColumnTypes, String> columnAttributes = new Dictionary<ColumnTypes, string>();

            var specificColumn = columns.FirstOrDefault(c => c.Name == "Logged date" && c.DbType == SqlDbType.DateTime);
            if (specificColumn != null)
                columnAttributes[specificColumn] = "Filter=\">@today-3\" SortOrder=\"1\" SortAsc=\"0\"";

            return columnAttributes;
        }
    }
}
