/*
 * Adapts Rebex's GraphClient to IEmailClient and adds a folder-info property that is null until
 * set.
 */
using Rebex.Net;

namespace Mimerex.Service.Models.EmailClient
{
    public class GraphApiClient : GraphClient, IEmailClient
    {

        public GraphFolderInfo MoveToFolderInfo { get; set; } = null;

        void IEmailClient.Disconnect() => base.Disconnect();
    }
}
