/*
 * Predefined risk management vulnerabilities query whose name, description and SQL text come from
 * localized resources. It is not hidden and counts totals.
 */
using Mimerex.WebApp.Models.Database;
using SE = Mimerex.WebApp.Resources.Localization;

namespace Mimerex.WebApp.Models.Admin.DataQueries.Examples
{
    public class RiskManagementVulnerabilitiesExample : DataQuery
    {
        public RiskManagementVulnerabilitiesExample()
        {
            Name = SE.RiskManagementVulnerabilities;
            Description = SE.RiskManagementVulnerabilitiesDescription;
            SqlQuery = SE.RiskManagementVulnerabilitiesSqlQuery;
            Hidden = false;
            ShowItemsInTotal = true;
        }
    }
}
