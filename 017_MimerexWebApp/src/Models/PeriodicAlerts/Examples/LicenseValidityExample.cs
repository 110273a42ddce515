/*
 * Predefined periodic alert that loads the license validity name, description and SQL text from
 * resources, sharing period identifier 3 with the warranty example.
 */
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Models.Database;

namespace Mimerex.WebApp.Models.PeriodicAlerts.Examples
{
    public class LicenseValidityExample : PeriodicAlert
    {
        public LicenseValidityExample() : base()
        {
            Name = Localization.LicenseValidityAlertName;
            Description = Localization.LicenseValidityAlertDescription;
            SqlQuery = Localization.LicenseValidityAlertSqlScript;
            PeriodicAlertPeriodId = 3;
        }
    }
}
