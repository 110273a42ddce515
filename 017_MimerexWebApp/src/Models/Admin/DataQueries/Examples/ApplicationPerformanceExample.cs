/*
 * Predefined application performance query. Its name, description and SQL text come from localized
 * resources, it is not hidden, and ShowItemsInTotal is on.
 */
using Mimerex.WebApp.Models.Database;
using SE = Mimerex.WebApp.Resources.Localization;

namespace Mimerex.WebApp.Models.Admin.DataQueries.Examples
{
    public class ApplicationPerformanceExample : DataQuery
    {
        public ApplicationPerformanceExample()
        {
            Name = SE.ApplicationPerformanceName;
            Description = SE.ApplicationPerformanceDescription;
            SqlQuery = SE.ApplicationPerformanceSqlScript;
            Hidden = false;
            ShowItemsInTotal = true;
        }
    }
}
