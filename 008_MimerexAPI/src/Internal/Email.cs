/*
 * Static entry point for address parsing, routed through ActionInvoker to IEmailService.
 */
using System.Collections.Generic;

using Mimerex.API.SD.Model;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Internal;

public class Email
{
    /// <summary>
    /// The service's tuple comes back unchanged: the parsed emails plus the counts of service and
    /// duplicate addresses.
    /// </summary>
    public static (List<EmailModel> emailsList, int serviceMailsCount, int duplicityMailsCount) ParseMulti(string addresses, bool distinct = true, bool removeServiceMail = true)
    {
        return ActionInvoker<IEmailService>.InvokeAction(s => s.ParseMulti(addresses, distinct, removeServiceMail));
    }
}
