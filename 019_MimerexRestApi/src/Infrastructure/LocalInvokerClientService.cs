/*
 * Adapts the shared local invoker base to this REST host: it takes the acting person from the
 * request claims and refuses the mail auto-action event.
 */
using Mimerex.API.Common.Model.CustomApps.Requests;

namespace Mimerex.RestApi.Infrastructure
{
    internal class LocalInvokerClientService : Apps.LocalInvokerClientServiceBase
    {
        protected override int GetCurrentPersonId()
        {
            // Yields 0 when the request has no usable person id claim.
            return PersonPrincipal.CurrentPersonId;
        }

        public override bool IMailMessageAutoAction_OnMessageReceived(OnMessageReceivedRequest onMessageReceivedRequest)
        {
            throw new NotSupportedException("Event IMailMessageAutoAction_OnMessageReceived is not supported in Mimerex Rest API");
        }
    }
}
