using System.Globalization;
using Mimerex.API.Common.Model;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.SD;
/// <summary>
/// Static entry points. Each call resolves IMessageTemplateService through ActionInvoker and
/// returns its result.
/// </summary>
public static class MessageTemplate
{
    public static string EvaluateMessageForApprover(string template, int ticketId, int? actId, CultureInfo language, HtmlTextModel commentForApprover)
    {
        return ActionInvoker<IMessageTemplateService>.InvokeAction(Service => Service.EvaluateForApprover(template, ticketId, actId, commentForApprover, language));
    }
}
