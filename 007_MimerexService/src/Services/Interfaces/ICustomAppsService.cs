/*
 * Custom-app hooks for incoming Rebex mail: an enabled check, saving and deleting received
 * messages, and a synchronous per-message callback that returns bool.
 */
using Rebex.Mail;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Services.Interfaces
{
    public interface ICustomAppsService
    {
        bool AreEnabled();
        Task DeleteReceivedMessageAsync(int id, CancellationToken cancellationToken);
        bool OnMessageReceived(int personId, int messageId, int sectionId, int ticketId);
        Task<int> SaveReceivedMessageAsync(MailMessage message);
    }
}
