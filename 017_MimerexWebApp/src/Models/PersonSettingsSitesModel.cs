/*
 * Builds the personal settings tiles for the current user, all routed to the Person controller.
 * Language and time, Display and Settings Backup are always listed. The absence, notifications and
 * signatures tiles depend on the service desk module, install application depends on the asset
 * module, and change password depends on whether the person can set a password. The tiles are
 * added in code order, which sets the display order.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Resources;
using System.Collections.Generic;

namespace Mimerex.WebApp.Models
{
    public class PersonSettingsSitesModel : SettingsSitesModel
    {
        public PersonSettingsSitesModel()
        {
            SettingsSites = new List<SettingsSite>();

            var language = new SettingsSite(Localization.LanguageAndTime, "Localization", "Person", Localization.ChooseYourOwnLanguageAndTimeZone);
            SettingsSites.Add(language);

            var grids = new SettingsSite(Localization.Display, "Display", "Person", Localization.CustomizeGridDisplay);
            SettingsSites.Add(grids);

            // The three service desk tiles are added as a group, between Display and Settings
            // Backup.
            if (ActivationHelper.IsSdActivated)
            {
                var absence = new SettingsSite(Localization.Absence, "OutOfOffice", "Person", Localization.PlanYourAbsence);
                SettingsSites.Add(absence);

                var notification = new SettingsSite(Localization.Notifications, "Notifications", "Person", Localization.SetWhichNotificationsYouWantToGet);
                SettingsSites.Add(notification);

                var signatures = new SettingsSite(Localization.EmailSignatures, "EmailSignatures", "Person", Localization.SetYourSigns);
                SettingsSites.Add(signatures);
            }

            var backup = new SettingsSite(Localization.SettingsBackup, "SettingsBackup", "Person", Localization.BackupAndRestoreOfYourSettings);
            SettingsSites.Add(backup);

            // This tile opens the InstallApplication page, whose model reads the AM agent link
            // setting.
            if (ActivationHelper.IsAmActivated)
            {
                var applications = new SettingsSite(Localization.InstallApplication, "InstallApplication", "Person", Localization.InstallationPackagesDownload);
                SettingsSites.Add(applications);
            }

            // The password tile depends on the person, not on a module. A user for whom
            // CanSetPassword returns false never sees it.
            if (PersonPrincipal.CurrentPerson.CanSetPassword())
            {
                var password = new SettingsSite(Localization.ChangePassword, "ChangePassword", "Person", Localization.ChangeOfYourPassword);
                SettingsSites.Add(password);
            }
        }
    }
}
