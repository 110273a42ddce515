/*
 * Serves asset-management settings. The two default texts come straight from the localization
 * resources. The transfer-confirm alert rules and config are returned from the injected repository
 * as they come. Each method writes a trace entry first, and the class keeps no state of its own.
 */
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service;
using Mimerex.API.Resources;
using System.Collections.Generic;


namespace Mimerex.API.AM.Service;

/// <summary>
/// Adds no logic of its own beyond the trace call, so any filtering or defaults for these settings
/// happen in the repository or the resources.
/// </summary>
class SettingsAmService(ISettingsAmRepository settingsAmRepository) : ServiceBase, ISettingsAmService
{
    public string AssetAssignmentReceptionConfirmationDefaultText()
    {
        Log.Trace("");

        return Localization.AssetAssignmentReceptionConfirmationDefaultText;
    }

    public string AssetAssignmentNotificationOfReturnedAssetDefaultText()
    {
        Log.Trace("");

        return Localization.AssetAssignmentNotificationOfReturnedAssetDefaultText;
    }

    public IEnumerable<TransferConfirmAlertRule> GetTransferConfirmAlertRules()
    {
        Log.Trace("");

        return settingsAmRepository.GetTransferConfirmAlertRules();
    }

    public TransferConfirmAlertConfig GetTransferConfirmAlertConfig()
    {
        Log.Trace("");

        return settingsAmRepository.GetTransferConfirmAlertConfig();
    }
}
