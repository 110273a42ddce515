/*
 * Reads and writes the asset assignment and asset check settings through the settings repository,
 * and fetches print report templates by type through a second repository. Both setters follow one
 * order: they load the stored settings, set the incoming object's id to 1, and save it inside a
 * transaction from ConnectionScope. They then call Locale.MarkNeedUpdate for each listed text
 * field whose value differs from the stored one, and commit. The getters and the template lookup
 * pass straight through to their repository.
 */
using System;
using System.Collections.Generic;
using Mimerex.API;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Repository.AM.Implementation;
using Mimerex.WebApp.Repository.Common;
using Mimerex.WebApp.Infrastructure.Data;

namespace Mimerex.WebApp.Service.AM.Implementation
{
    public class AssetSettingsService : IAssetSettingsService
    {
        /// <summary>
        /// Repository injected in constructor
        /// </summary>
        private readonly IAssetSettingsRepository assetSettingsRepository;

        /// <summary>
        /// Repository injected in constructor
        /// </summary>
        private readonly IPrintReportTemplatesRepository printReportTemplatesRepository;

        /// <summary>
        /// Initializes a new instance of AssetSettingsService
        /// </summary>
        /// <param name="assetSettingsRepository">Repository injected by DI</param>
        public AssetSettingsService(
            IAssetSettingsRepository assetSettingsRepository,
            IPrintReportTemplatesRepository printReportTemplatesRepository)
        {
            this.assetSettingsRepository = assetSettingsRepository;
            this.printReportTemplatesRepository = printReportTemplatesRepository;
        }

        /// <summary>
        /// Get AssetAssignment Settings
        /// </summary>
        /// <returns>Settings</returns>
        public AssetAssignmentSettings GetAssetAssignmentSettings()
        {
            // Returns whatever the repository returns; nothing is cached in this class, so each
            // call reads again.
            return assetSettingsRepository.GetAssetAssignmentSettings();
        }

        /// <summary>
        /// Update AssetAssignment Settings
        /// </summary>
        /// <param name="newSettings">Settings</param>
        /// <returns>Whether update of settings was successfull</returns>
        public bool SetAssetAssignmentSettings(AssetAssignmentSettings newSettings)
        {
            // Loaded before the save, so the comparisons below see the stored values rather than
            // the ones just written.
            AssetAssignmentSettings oldAssignmentSettings = assetSettingsRepository.GetAssetAssignmentSettings();
            
            // This changes the caller's own object, so the caller sees id 1 afterwards; 1 is also
            // the record id passed to every MarkNeedUpdate call below.
            newSettings.id = 1;

            using (var scope = ConnectionScope.Get())
            {
                // The save and all mark calls share this transaction; CommitTransaction is reached
                // only if none of them throws.
                scope.BeginTransaction();

                assetSettingsRepository.SetAssetAssignmentSettings(newSettings);

                // Each text field is checked on its own with !=, so if only the subject changed,
                // only that one field is marked; unchanged text causes no call.
                if (oldAssignmentSettings.ReceptionConfirmationSubject != newSettings.ReceptionConfirmationSubject)
                {
                    Locale.MarkNeedUpdate("AssetAssignmentSettings", "ReceptionConfirmationSubject", 1);
                }

                if (oldAssignmentSettings.ReceptionConfirmationText != newSettings.ReceptionConfirmationText)
                {
                    Locale.MarkNeedUpdate("AssetAssignmentSettings", "ReceptionConfirmationText", 1);
                }

                if (oldAssignmentSettings.NotificationOfReturnedAssetSubject != newSettings.NotificationOfReturnedAssetSubject)
                {
                    Locale.MarkNeedUpdate("AssetAssignmentSettings", "NotificationOfReturnedAssetSubject", 1);
                }

                if (oldAssignmentSettings.NotificationOfReturnedAssetText != newSettings.NotificationOfReturnedAssetText)
                {
                    Locale.MarkNeedUpdate("AssetAssignmentSettings", "NotificationOfReturnedAssetText", 1);
                }

                scope.CommitTransaction();
            }

            // Always true once the commit is reached; failures surface as exceptions, not as
            // false.
            return true;
        }

        /// <summary>
        /// Get print report templates of specific types
        /// </summary>
        /// <param name="typeIds">Type ids</param>
        /// <returns>Print report templates</returns>
        public List<PrintReportTemplate> GetPrintReportTemplates(IEnumerable<int> typeIds)
        {
            // Filtering by the given type ids is left to the repository.
            return printReportTemplatesRepository.GetPrintReportTemplatesOfTypes(typeIds);
        }

        /// <summary>
        /// Get AssetCheck Settings
        /// </summary>
        /// <returns>Settings</returns>
        public AssetCheckSettings GetAssetCheckSettings()
        {
            return assetSettingsRepository.GetAssetCheckSettings();
        }

        /// <summary>
        /// Update AssetCheck Settings
        /// </summary>
        /// <param name="newSettings">Settings</param>
        /// <returns>Whether update of settings was successfull</returns>
        public bool SetAssetCheckSettings(AssetCheckSettings newSettings)
        {
            AssetCheckSettings oldCheckSettings = assetSettingsRepository.GetAssetCheckSettings();

            // Sets id 1 here as well, again on the caller's object.
            newSettings.id = 1;

            using (var scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();

                assetSettingsRepository.SetAssetCheckSettings(newSettings);

                // Only the two confirmation notification fields are compared; any other change in
                // the settings is saved without a mark call.
                if (oldCheckSettings.ConfirmationNotificationSubject != newSettings.ConfirmationNotificationSubject)
                {
                    Locale.MarkNeedUpdate("AssetCheckSettings", "ConfirmationNotificationSubject", 1);
                }

                if (oldCheckSettings.ConfirmationNotificationText != newSettings.ConfirmationNotificationText)
                {
                    Locale.MarkNeedUpdate("AssetCheckSettings", "ConfirmationNotificationText", 1);
                }

                scope.CommitTransaction();
            }

            return true;
        }
    }
}
