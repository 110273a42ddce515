/*
 * Builds the personal settings backup tiles. Each tile runs a script that posts to a Person action
 * and has no action or controller of its own. A single check for an existing backup decides how
 * the create tile behaves and whether the restore tile is shown. Restore default is always listed
 * last.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using System.Collections.Generic;

namespace Mimerex.WebApp.Models
{
    public class SettingsBackupSitesModel : SettingsSitesModel
    {
        public SettingsBackupSitesModel()
        {
            SettingsSites = new List<SettingsSite>();

            // The check is made once, and both the create tile and the restore tile depend on the
            // result.
            bool hasBackup = tPerson.HaveSettingsBackup(PersonPrincipal.CurrentPersonId);

            SettingsSite createSetting;
            // When a backup already exists, creating a new one goes through DoWork with the
            // "already created" message. Otherwise it posts directly through DoWorkNoDialog.
            if (hasBackup)
                createSetting = new SettingsSite(Localization.CreateBackup, "", "", Localization.NoticeCreateBackup, "DoWork(AppBase+\"Person/CreateBackup/\", '" + Localization.BackupAlreadyCreated + "');");
            else
                createSetting = new SettingsSite(Localization.CreateBackup, "", "", Localization.NoticeCreateBackup, "DoWorkNoDialog(AppBase+\"Person/CreateBackup/\");");
            SettingsSites.Add(createSetting);

            // Restoring is offered only when there is a backup to restore.
            if (hasBackup)
            {
                var restoreSetting = new SettingsSite(Localization.RestoreBackup, "", "", Localization.NoticeRestoreBackup, "DoWork(AppBase+\"Person/RestoreBackup/\", '" + Localization.ReallyRestoreBackup + "');");
                SettingsSites.Add(restoreSetting);
            }

            var restoreDefaultSetting = new SettingsSite(Localization.RestoreDefault, "", "", Localization.NoticeRestoreDefault, "DoWork(AppBase+\"Person/RestoreDefault/\", '" + Localization.ReallyRestoreDefault + "');");
            SettingsSites.Add(restoreDefaultSetting);
        }
    }
}
