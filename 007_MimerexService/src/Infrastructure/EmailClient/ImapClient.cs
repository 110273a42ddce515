/*
 * Rebex Imap as IEmailClient; the interface's Disconnect calls the base.
 */
using Rebex.Net;

namespace Mimerex.Service.Infrastructure.EmailClient;

public class ImapClient : Imap, IEmailClient
{
  void IEmailClient.Disconnect()
  {
    Disconnect();
  }
}
