/*
 * Declares reads of settings: two default texts as strings, the transfer confirm alert rules, and
 * the TransferConfirmAlertConfig that HandoverProtocolNotificationService.GetConfig also returns.
 */
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service;
using System.Collections.Generic;
using Mimerex.API.AM.Service;

namespace Mimerex.API.AM.Service.Interfaces;

public interface ISettingsAmService
{
    string AssetAssignmentReceptionConfirmationDefaultText();
    string AssetAssignmentNotificationOfReturnedAssetDefaultText();
    IEnumerable<TransferConfirmAlertRule> GetTransferConfirmAlertRules();
    TransferConfirmAlertConfig GetTransferConfirmAlertConfig();
}
