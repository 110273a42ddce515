/*
 * Exposes Rebex's Imap client through IEmailClient, forwarding Disconnect to the base
 * implementation.
 */
using Rebex.Net;

namespace Mimerex.Service.Models.EmailClient
{
    public class ImapClient : Imap, IEmailClient
    {
        void IEmailClient.Disconnect() => base.Disconnect();

    }
}
