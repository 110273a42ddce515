/*
 * Static entry point that passes one periodic alert, a connection string and a cancellation token
 * to IPeriodicAlertService.SendAsync through ActionInvoker, then awaits it.
 */
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Utils;

namespace Mimerex.API.Internal
{
	public static class PeriodicAlert
	{
		public static async Task SendAsync(Common.Model.Database.PeriodicAlert periodicAlert, string connectionString, CancellationToken cancellationToken)
		{
			await ActionInvoker<Common.Service.Interfaces.IPeriodicAlertService>.InvokeActionAsync(async Service => await Service.SendAsync(periodicAlert, connectionString, cancellationToken));
		}
	}
}
