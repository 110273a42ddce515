/*
 * Declares a single operation that queues a mail message.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.Common.Repository.Interfaces
{
    public interface IMailRepository
    {
        void Queue(MailMessage message);
    }
}
