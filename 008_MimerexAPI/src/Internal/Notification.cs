/*
 * Static facade over INotificationService for ticket-creation and mention notifications, with each
 * call routed through ActionInvoker.
 */
using System.Collections.Generic;

using Mimerex.API.SD.Model;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Internal;

public static class Notification
{
    /// <summary>
    /// notifyRequester must be supplied, while notifySolvers defaults to true, so solvers are
    /// notified unless false is passed.
    /// </summary>
    public static void NotifyOnTicketCreated(int actId, bool notifyRequester, bool notifySolvers = true)
    {
        ActionInvoker<INotificationService>.InvokeAction(Service => Service.NotifyOnTicketCreated(actId, notifyRequester, notifySolvers));
    }

    public static void NotifyOnMention(int ticketId, int actId, IEnumerable<int> mentionedPersonIds, string authorName, MentionContext context)
    {
        ActionInvoker<INotificationService>.InvokeAction(Service => Service.NotifyOnMention(ticketId, actId, mentionedPersonIds, authorName, context));
    }
}
