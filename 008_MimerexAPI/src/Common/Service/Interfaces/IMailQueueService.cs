/*
 * Queues a System.Net.Mail or Rebex mail message with an Email.MailQueuePriority, which is
 * Standard by default.
 */
using System.Net.Mail;

namespace Mimerex.API.Common.Service.Interfaces;

public interface IMailQueueService
{
    void Queue(MailMessage message, Email.MailQueuePriority queuePriority = Email.MailQueuePriority.Standard);
    void Queue(Rebex.Mail.MailMessage message, Email.MailQueuePriority queuePriority = Email.MailQueuePriority.Standard);
}
