/*
 * Predefined security change log query with a localized name, description and SQL text. It is
 * hidden, but ShowItemsInTotal is still on.
 */
using Mimerex.WebApp.Models.Database;
using SE = Mimerex.WebApp.Resources.Localization;

namespace Mimerex.WebApp.Models.Admin.DataQueries.Examples
{
    public class SecurityChangeLogExample : DataQuery
    {
        public SecurityChangeLogExample()
        {
            Name = SE.SecurityChangeLogName;
            Description = SE.SecurityChangeLogDescription;
            SqlQuery = SE.SecurityChangeLogSqlScript;
            Hidden = true;
            ShowItemsInTotal = true;
        }
    }
}
