/*
 * Runs the local IMailMessageAutoAction handlers for a received-message request, then calls the
 * original service only if none of them returned false; otherwise it returns false.
 */
using Mimerex.API.Common.Model.CustomApps.Requests;
using static Mimerex.API.Setting.ProviderSetting;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.Apps;
using Mimerex.Apps.API;
using Mimerex.Context;
using Mimerex.Context.DB;
using Rebex.Mail;

namespace Mimerex.Service.Infrastructure
{
  internal class LocalInvokerClientService : LocalInvokerClientServiceBase
  {
    protected override int GetCurrentPersonId()
    {
      return ApplicationContextProvider.GetCurrentPersonId();
    }

    public override bool IMailMessageAutoAction_OnMessageReceived(OnMessageReceivedRequest onMessageReceivedRequest)
    {
      // Stays true when no handler runs, so the request still reaches the original service.
      bool resultLocal = true;

      InvokeLocal<IMailMessageAutoAction>(f =>
      {
        // Once a handler has rejected, later handlers are skipped and the lambda returns false
        // instead of true.
        if (resultLocal)
        {
          // Each handler call gets its own connection scope, disposed as soon as that call
          // returns.
          using (IConnectionScope cs = MimerexContext.GetConnectionScope())
          {
            bool result = f.OnMessageReceived(cs.LegacyConnection, cs.LegacyTransaction, default(MailMessage), onMessageReceivedRequest.SectionId, onMessageReceivedRequest.TicketId, onMessageReceivedRequest.FromPersonId);
            if (!result)
            {
              resultLocal = false;
            }
          }

          return true;
        }

        return false;
      },
      nameof(IMailMessageAutoAction_OnMessageReceived));

      if (resultLocal)
      {
        return InvokeOriginal(s => ((ISDCustomAppsClientService)s).IMailMessageAutoAction_OnMessageReceived(onMessageReceivedRequest), true);
      }

      return resultLocal;
    }
  }
}
