/*
 * Forwards sending and address and subject helpers for ticket e-mail to IEmailService through
 * ActionInvoker, passing arguments unchanged and returning the service's result. Several calls
 * return tuples, so callers get counts alongside the parsed addresses.
 */
using System.Collections.Generic;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.SD;
/// <summary>
/// Static entry points for ticket e-mail messages. Each call resolves IEmailService through
/// ActionInvoker and returns its result.
/// </summary>
public static class Message
{
    /// <summary>
    /// Returns the act the service creates for the sent message.
    /// </summary>
    public static tAct Send(int ticketId, string subject, int fromPersonId, HtmlTextModel message, SendMessageSettingsModel settings)
    {
        return ActionInvoker<IEmailService>.InvokeAction(Service => Service.Send(ticketId, subject, fromPersonId, message, settings));
    }

    /// <summary>
    /// distinct defaults to true, and the tuple carries the total count and the count of service
    /// mail addresses.
    /// </summary>
    public static (List<EmailModel> emails, int totalCount, int serviceMailCount) ParseMulti(string addresses, bool distinct = true)
    {
        return ActionInvoker<IEmailService>.InvokeAction(Service => Service.ParseMulti(addresses, distinct));
    }

    /// <summary>
    /// Returns a single valid flag in place of the total count.
    /// </summary>
    public static (List<EmailModel> emails, bool valid, int serviceMailCount) ParseMultiAndValidate(string addresses)
    {
        return ActionInvoker<IEmailService>.InvokeAction(Service => Service.ParseMultiAndValidate(addresses));
    }

    public static (List<EmailModel> emails, int removeCount) RemoveSectionEmails(List<EmailModel> mailRecipients)
    {
        // Returns the remaining recipients together with how many were removed.
        return ActionInvoker<IEmailService>.InvokeAction(Service => Service.RemoveSectionEmails(mailRecipients));
    }

    public static string RemoveLeadingRefw(string subject)
    {
        return ActionInvoker<IEmailService>.InvokeAction(Service => Service.RemoveLeadingRefw(subject));
    }

    public static string GetSubject(string subject, string ticketTag, string prefix = "", int maxSubjectLength = 0)
    {
        // The empty prefix and a maxSubjectLength of 0 are forwarded as given; how the service
        // treats 0 is decided there.
        return ActionInvoker<IEmailService>.InvokeAction(Service => Service.GetSubject(subject, ticketTag, prefix, maxSubjectLength));
    }
}
