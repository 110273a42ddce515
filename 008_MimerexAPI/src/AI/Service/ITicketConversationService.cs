/*
 * Produces an AI result string from a ticket and its acts. It takes a client, a response language
 * and a caller-supplied computation delegate, and can optionally include the ticket name.
 */
using Mimerex.API.AI.Infrastructure;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AI.Service
{
    internal interface ITicketConversationService
    {
        string GetAIResultFromActs(tHdTicket ticket, IEnumerable<tAct> acts, AIClient client, string responseLanguage, 
            Func<string, string, AIClient, string, int, string> aiComputationFunction, bool addTicketName = false);
    }
}
