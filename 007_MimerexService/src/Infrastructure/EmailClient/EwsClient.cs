/*
 * Rebex Ews as IEmailClient, adding settable login type and move-to folder properties; Disconnect
 * calls the base.
 */
using Rebex.Net;

namespace Mimerex.Service.Infrastructure.EmailClient;

public class EwsClient : Ews, IEmailClient
{
  public EwsLoginType LoginType { set; get; }


  public EwsFolderInfo MoveToFolderInfo { set; get; }


  void IEmailClient.Disconnect()
  {
    Disconnect();
  }


  public enum EwsLoginType
  {
    Basic,
    OAuthDaemon
  }
}
