/*
 * Reads and saves two settings records, one for asset assignment and one for asset checks, and
 * fetches print report templates, by delegating to repositories injected through the constructor.
 * Each save reads the stored record first, forces the new record's id to 1 and writes it inside a
 * transaction. It then compares the old and new notification subject and text fields one by one.
 * Each changed field is flagged through Locale.MarkNeedUpdate under its settings name and property
 * name, before the commit.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Service.AM.Interfaces;
using System.Collections.Generic;

namespace Mimerex.WebApp.Service.AM
{
    public class AssetSettingsService : IAssetSettingsService
    {
        private readonly IAssetSettingsRepository assetSettingsRepository;
        private readonly IPrintReportTemplatesRepository printReportTemplatesRepository;

        public AssetSettingsService(IAssetSettingsRepository assetSettingsRepository, IPrintReportTemplatesRepository printReportTemplatesRepository)
        {
            this.assetSettingsRepository = assetSettingsRepository;
            this.printReportTemplatesRepository = printReportTemplatesRepository;
        }

        public AssetAssignmentSettings GetAssetAssignmentSettings()
        {
            return this.assetSettingsRepository.GetAssetAssignmentSettings();
        }

        /// <summary>
        /// Returns true on every path that completes; there is no false branch, so failures reach
        /// the caller only as exceptions.
        /// </summary>
        public bool SetAssetAssignmentSettings(AssetAssignmentSettings newSettings)
        {
            // The stored values are read before the write, so the comparisons below see the
            // previous texts rather than the ones just saved.
            var oldSettingsData = this.assetSettingsRepository.GetAssetAssignmentSettings();

            // The record handed to the repository carries id 1, whatever id the caller sent.
            newSettings.id = 1;

            using (var scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();
                this.assetSettingsRepository.SetAssetAssignmentSettings(newSettings);

                // Each field is compared on its own. For example, changing only the subject flags
                // ReceptionConfirmationSubject and leaves ReceptionConfirmationText unflagged.
                if (oldSettingsData.ReceptionConfirmationSubject != newSettings.ReceptionConfirmationSubject)
                {
                    Locale.MarkNeedUpdate("AssetAssignmentSettings", "ReceptionConfirmationSubject");
                }

                if (oldSettingsData.ReceptionConfirmationText != newSettings.ReceptionConfirmationText)
                {
                    Locale.MarkNeedUpdate("AssetAssignmentSettings", "ReceptionConfirmationText");
                }

                if (oldSettingsData.NotificationOfReturnedAssetSubject != newSettings.NotificationOfReturnedAssetSubject)
                {
                    Locale.MarkNeedUpdate("AssetAssignmentSettings", "NotificationOfReturnedAssetSubject");
                }

                if (oldSettingsData.NotificationOfReturnedAssetText != newSettings.NotificationOfReturnedAssetText)
                {
                    Locale.MarkNeedUpdate("AssetAssignmentSettings", "NotificationOfReturnedAssetText");
                }

                // The locale flags are raised before this commit. If the write or a flag call
                // throws, the scope is disposed without reaching CommitTransaction.
                scope.CommitTransaction();
            }

            return true;
        }

        public List<PrintReportTemplate> GetPrintReportTemplates(IEnumerable<int> typeIds)
        {
            return this.printReportTemplatesRepository.GetPrintReportTemplatesOfTypes(typeIds);
        }

        public AssetCheckSettings GetAssetCheckSettings()
        {
            return this.assetSettingsRepository.GetAssetCheckSettings();
        }

        /// <summary>
        /// Follows the same sequence as SetAssetAssignmentSettings, but only the two confirmation
        /// notification fields are tracked for locale updates.
        /// </summary>
        public bool SetAssetCheckSettings(AssetCheckSettings newSettings)
        {
            var oldSettingsData = this.assetSettingsRepository.GetAssetCheckSettings();

            // Id is fixed at 1 here too, so the caller's id never reaches the repository.
            newSettings.id = 1;

            using (var scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();
                this.assetSettingsRepository.SetAssetCheckSettings(newSettings);

                if (oldSettingsData.ConfirmationNotificationSubject != newSettings.ConfirmationNotificationSubject)
                {
                    Locale.MarkNeedUpdate("AssetCheckSettings", "ConfirmationNotificationSubject");
                }

                if (oldSettingsData.ConfirmationNotificationText != newSettings.ConfirmationNotificationText)
                {
                    Locale.MarkNeedUpdate("AssetCheckSettings", "ConfirmationNotificationText");
                }

                scope.CommitTransaction();
            }

            return true;
        }
    }
}
