/*
 * Rebex GraphClient as IEmailClient, with a settable move-to folder property.
 */
using Rebex.Net;

namespace Mimerex.Service.Infrastructure.EmailClient;

public class GraphApiClient : GraphClient, IEmailClient
{
  public GraphFolderInfo MoveToFolderInfo { set; get; }


  void IEmailClient.Disconnect()
  {
    Disconnect();
  }
}
