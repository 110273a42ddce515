/*
 * Asset check queries: a count of a user's assets in the given statuses, localized notification
 * texts and the notification receivers.
 */
using Mimerex.WebApp.Models;
using System.Collections.Generic;

namespace Mimerex.WebApp.Repository.AM.Interfaces
{
    public interface IAssetCheckRepository
    {
        int AssetsCount(int userNodeId, IEnumerable<int> statusIds);

        List<AssetCheckNotificationLocale> GetLocalizedNotifications();

        List<AssetCheckReceivers> GetNotificationReceivers();
    }
}
