/*
 * Returns the same TransferConfirmAlertConfig type as the settings repository and sends
 * notifications asynchronously, reporting an int.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Service.Interfaces
{
    public interface IHandoverProtocolNotificationService
    {
        TransferConfirmAlertConfig GetConfig();
        Task<int> SendAsync(CancellationToken cancellationToken);
    }
}
