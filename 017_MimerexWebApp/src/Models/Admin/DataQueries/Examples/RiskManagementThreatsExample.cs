/*
 * Predefined risk management threats query whose name, description and SQL text come from
 * localized resources. It is not hidden and counts totals.
 */
using Mimerex.WebApp.Models.Database;
using SE = Mimerex.WebApp.Resources.Localization;

namespace Mimerex.WebApp.Models.Admin.DataQueries.Examples
{
    public class RiskManagementThreatsExample : DataQuery
    {
        public RiskManagementThreatsExample()
        {
            Name = SE.RiskManagementThreats;
            Description = SE.RiskManagementThreatsDescription;
            SqlQuery = SE.RiskManagementThreatsSqlQuery;
            Hidden = false;
            ShowItemsInTotal = true;
        }
    }
}
