/*
 * Runs one asynchronous chat turn for a person, given the message history and a debug flag, and
 * returns a ChatResponse.
 */
using Mimerex.WebApp.Models.Common.Chatbot;

namespace Mimerex.WebApp.Service.Common.Interfaces
{
    public interface IChatService
    {
        Task<ChatResponse> ChatAsync(
            int personId,
            List<ChatMessageModel> history,
            bool isDebugOn,
            CancellationToken cancellationToken);
    }
}
