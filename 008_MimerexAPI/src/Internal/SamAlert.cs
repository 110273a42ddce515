/*
 * Static wrappers over ISamAlertsService through ActionInvoker. SendNotifications awaits SendAsync
 * with the caller's token and returns its int count, and GetConfig returns the SamAlertConfig
 * synchronously.
 */
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Utils;

namespace Mimerex.API.Internal
{
	public class SamAlert
	{
		public static async Task<int> SendNotifications(CancellationToken cancellationToken)
		{
			return await ActionInvoker<AM.Service.Interfaces.ISamAlertsService>.InvokeActionAsync(async Service => await Service.SendAsync(cancellationToken));
		}

		public static Common.Model.Database.SamAlertConfig GetConfig()
		{
			return ActionInvoker<AM.Service.Interfaces.ISamAlertsService>.InvokeAction(Service => Service.GetConfig());
		}
	}
}
