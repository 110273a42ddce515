/*
 * Builds the service desk settings tiles, all routed to the SettingsSD controller. General and
 * Notifications are always listed, and Attendance is added only when that module is activated.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Resources;
using System.Collections.Generic;

namespace Mimerex.WebApp.Models
{
    public class AdminSdSettingsSitesModel : SettingsSitesModel
    {
        public AdminSdSettingsSitesModel()
        {
            SettingsSites = new List<SettingsSite>();

            var general = new SettingsSite(Localization.General, "General", "SettingsSD", Localization.GeneralSettingsForSD);
            SettingsSites.Add(general);

            var notifications = new SettingsSite(Localization.Notifications, "Notifications", "SettingsSD", Localization.SettingsForAutomaticalySendedNotifications);
            SettingsSites.Add(notifications);

            // Attendance is the only optional tile here, and it is always placed after the two
            // fixed ones.
            if (ActivationHelper.IsAttendanceActivated)
            {
                var attendance = new SettingsSite(Localization.Attendance, "Attendance", "SettingsSD", Localization.SettingsForAttendance);
                SettingsSites.Add(attendance);
            }
        }
    }
}
