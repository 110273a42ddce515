/*
 * Predefined periodic alert that loads the warranty alert's name, description and SQL text from
 * localized resources and sets period identifier 3.
 */
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Models.Database;

namespace Mimerex.WebApp.Models.PeriodicAlerts.Examples
{
    public class DeviceWarantyExample : PeriodicAlert
    {
        public DeviceWarantyExample() : base()
        {
            Name = Localization.DevicesWarrantyAlertName;
            Description = Localization.DevicesWarrantyAlertDescription;
            SqlQuery = Localization.DevicesWarrantyAlertSqlScript;
            PeriodicAlertPeriodId = 3;
        }
    }
}
