/*
 * Counts assets for a user node filtered by status ids, reads notification texts and receivers,
 * and saves a per-object check result.
 */
using Mimerex.WebApp.Models;
using System.Collections.Generic;

namespace Mimerex.WebApp.Service.AM.Interfaces
{
    public interface IAssetCheckService
    {
        int AssetsCount(int userNodeId, IEnumerable<int> statusIds);

        List<AssetCheckNotificationLocale> GetLocalizedNotifications();

        List<AssetCheckReceivers> GetNotificationReceivers();

        /// <summary>
        /// found is nullable, so a result can be saved with neither a yes nor a no.
        /// </summary>
        void Save(int objectId, bool? found, string note, string reason);
    }
}
