/*
 * Static wrappers over IHandoverProtocolNotificationService through ActionInvoker.
 * SendNotifications awaits SendAsync with the caller's token and returns its int result, and
 * GetConfig returns the TransferConfirmAlertConfig synchronously.
 */
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Utils;

namespace Mimerex.API.Internal
{
	public class HandoverProtocol
	{
		public static async Task<int> SendNotifications(CancellationToken cancellationToken)
		{
			return await ActionInvoker<AM.Service.Interfaces.IHandoverProtocolNotificationService>.InvokeActionAsync(async Service => await Service.SendAsync(cancellationToken));
		}

		public static Common.Model.Database.TransferConfirmAlertConfig GetConfig()
		{
			return ActionInvoker<AM.Service.Interfaces.IHandoverProtocolNotificationService>.InvokeAction(Service => Service.GetConfig());
		}
	}
}
