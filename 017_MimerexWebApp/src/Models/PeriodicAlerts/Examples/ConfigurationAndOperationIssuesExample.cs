/*
 * Predefined periodic alert whose name, description and SQL query text all come from localized
 * resources, while its constructor fixes the period identifier at 1.
 */
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Models.Database;

namespace Mimerex.WebApp.Models.PeriodicAlerts.Examples
{
    public class ConfigurationAndOperationIssuesExample : PeriodicAlert
    {
        public ConfigurationAndOperationIssuesExample() : base()
        {
            Name = Localization.ConfigurationAndOperationIssuesName;
            Description = Localization.ConfigurationAndOperationIssuesDescription;
            SqlQuery = Localization.ConfigurationAndOperationIssuesSqlScript;
            PeriodicAlertPeriodId = 1;
        }
    }
}
