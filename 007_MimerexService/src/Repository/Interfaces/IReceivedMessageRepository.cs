/*
 * Stores, deletes and queries received messages; CreateAsync yields an int, and DeleteAsync takes
 * an int id.
 */
using Mimerex.API.Common.Model.Database;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Repository.Interfaces
{
    public interface IReceivedMessageRepository
    {
        Task<int> CreateAsync(ReceivedMessage receivedMessage);
        Task DeleteAsync(int id, CancellationToken cancellationToken);
        /// <summary>
        /// Looks up an earlier act within one ticket from the inReplyTo value, the To and Cc text,
        /// and the sender's person ID.
        /// </summary>
        Task<tAct> GetOriginalMessageActForInReplyTo(int ticketId, string inReplyTo, string replyReceiverTo, string replyReceiverCc, int fromPersonId, CancellationToken cancellationToken);
    }
}
