using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Common;

/// <summary>
/// Mail queue priorities, and static entry points that queue a message through
/// IMailQueueService (resolved by ActionInvoker).
/// </summary>
public static class Email
{
    /// <summary>
    /// Stored as MailQueue.Priority; the sender takes higher values first.
    /// </summary>
    public enum MailQueuePriority
    {
        Standard = 0,
        QueueWithHighPriority = 1,
        Critical = 2
    }

    public static void Queue(System.Net.Mail.MailMessage message, MailQueuePriority queuePriority = MailQueuePriority.Standard)
    {
        ActionInvoker<IMailQueueService>.InvokeAction(service => service.Queue(message, queuePriority));
    }

    public static void Queue(Rebex.Mail.MailMessage message, MailQueuePriority queuePriority = MailQueuePriority.Standard)
    {
        ActionInvoker<IMailQueueService>.InvokeAction(service => service.Queue(message, queuePriority));
    }
}
