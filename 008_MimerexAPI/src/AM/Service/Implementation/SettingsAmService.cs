/*
 * Supplies asset-management settings: two default texts for asset assignment messages, taken from
 * the localized resources, and transfer-confirmation alert rules and configuration, read straight
 * from the repository. Each method only traces the call and returns; none of them checks access or
 * module activation.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.AM.Repository;
using Mimerex.API.Common.Service.Implementation;
using System.Collections.Generic;
using Mimerex.API.Resources;

namespace Mimerex.API.AM.Service.Implementation
{
    internal class SettingsAmService : ServiceBase, ISettingsAmService
    {
        private readonly ISettingsAmRepository settingsAmRepository;

        public SettingsAmService(ISettingsAmRepository settingsAmRepository)
        {
            this.settingsAmRepository = settingsAmRepository;
        }

        public string AssetAssignmentReceptionConfirmationDefaultText()
        {
            Log.Trace();

            return Localization.AssetAssignmentReceptionConfirmationDefaultText;
        }

        public string AssetAssignmentNotificationOfReturnedAssetDefaultText()
        {
            Log.Trace();

            return Localization.AssetAssignmentNotificationOfReturnedAssetDefaultText;
        }

        public IEnumerable<TransferConfirmAlertRule> GetTransferConfirmAlertRules()
        {
            Log.Trace();

            // Returns the repository's result as it is, without filtering.
            return settingsAmRepository.GetTransferConfirmAlertRules();
        }

        public TransferConfirmAlertConfig GetTransferConfirmAlertConfig() 
        {
            Log.Trace();

            return settingsAmRepository.GetTransferConfirmAlertConfig();
        }
    }
}
