/*
 * Adapts the Rebex Ews client to IEmailClient. It adds a login type choice and a folder-info
 * property that is null until set.
 */
using Rebex.Net;

namespace Mimerex.Service.Models.EmailClient
{
    public class EwsClient : Ews, IEmailClient
    {
        public EwsLoginType LoginType { get; set; }
        public EwsFolderInfo MoveToFolderInfo { get; set; } = null;

        /// <summary>
        /// Explicit interface implementation that only forwards to the base Ews Disconnect.
        /// </summary>
        void IEmailClient.Disconnect() => base.Disconnect();

        public enum EwsLoginType
        {
            Basic,
            OAuthDaemon
        }
    }
}
