/*
 * Custom app client service that takes the current person from PersonPrincipal and, for
 * message-received events, runs locally registered mail auto actions before the base service's
 * original call.
 */
using Mimerex.API.Common.Model.CustomApps.Requests;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.Apps;
using Mimerex.Apps.API;
using Mimerex.Context;
using Mimerex.Context.DB;
using Rebex.Mail;

namespace Mimerex.WebApp.Infrastructure;

internal class LocalInvokerClientService : LocalInvokerClientServiceBase
{
    protected override int GetCurrentPersonId()
    {
        return PersonPrincipal.CurrentPersonId;
    }

    public override bool IMailMessageAutoAction_OnMessageReceived(OnMessageReceivedRequest onMessageReceivedRequest)
    {
        // Captured by the lambda, so one local action returning false is seen by every later
        // invocation and by the final check.
        var resultLocal = true;

        InvokeLocal((IMailMessageAutoAction f) =>
        {
            // Once any action has vetoed, later invocations skip their action and return false to
            // InvokeLocal.
            if (resultLocal)
            {
                // Each action gets its own connection scope, passing its legacy connection and
                // transaction.
                using (IConnectionScope connectionScope = MimerexContext.GetConnectionScope())
                {
                    var resultActionLocal = f.OnMessageReceived(connectionScope.LegacyConnection, connectionScope.LegacyTransaction, null, onMessageReceivedRequest.SectionId, onMessageReceivedRequest.TicketId, onMessageReceivedRequest.FromPersonId);
                    if (!resultActionLocal)
                    {
                        resultLocal = false;
                    }

                    return true;
                }
            }

            return false;
        }, "IMailMessageAutoAction_OnMessageReceived");

        // The original service is called only when no local action returned false; otherwise false
        // is returned without calling it.
        if (resultLocal)
        {
            return InvokeOriginal((ICustomAppsClientService s) => ((ISDCustomAppsClientService)s).IMailMessageAutoAction_OnMessageReceived(onMessageReceivedRequest), true);
        }

        return resultLocal;
    }
}
