/*
 * Internal read-only contract that synchronously returns transfer confirmation alert rules as a
 * sequence and their configuration as a single object.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Repository.Interfaces
{
    internal interface ISettingsAmRepository
    {
        IEnumerable<TransferConfirmAlertRule> GetTransferConfirmAlertRules();
        TransferConfirmAlertConfig GetTransferConfirmAlertConfig();
    }
}
