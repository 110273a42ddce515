/*
 * Static entry points for asset-management settings. Each method passes a lambda that calls the
 * matching ISettingsAmService member to ActionInvoker<ISettingsAmService>.InvokeAction and returns
 * its result. Together they expose the two default notification texts and the
 * transfer-confirmation alert rules and configuration.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;
using System.Collections.Generic;

namespace Mimerex.API.AM
{
	public static class SettingsAm
	{
		public static string AssetAssignmentReceptionConfirmationDefaultText()
		{
			return ActionInvoker<ISettingsAmService>.InvokeAction(service => service.AssetAssignmentReceptionConfirmationDefaultText());
		}

		public static string AssetAssignmentNotificationOfReturnedAssetDefaultText()
		{
			return ActionInvoker<ISettingsAmService>.InvokeAction(service => service.AssetAssignmentNotificationOfReturnedAssetDefaultText());
		}

        /// <summary>
        /// The rules are returned as the service yields them, with no filtering or ordering applied
        /// here.
        /// </summary>
        public static IEnumerable<TransferConfirmAlertRule> GetTransferConfirmAlertRules()
        {
            return ActionInvoker<ISettingsAmService>.InvokeAction(service => service.GetTransferConfirmAlertRules());
        }

        public static TransferConfirmAlertConfig GetTransferConfirmAlertConfig()
        {
            return ActionInvoker<ISettingsAmService>.InvokeAction(service => service.GetTransferConfirmAlertConfig());
        }
    }
}
