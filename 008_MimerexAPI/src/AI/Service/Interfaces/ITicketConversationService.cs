using Mimerex.API.AI.Infrastructure.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Newtonsoft.Json.Linq;
using System;
using System.Text.Encodings.Web;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.AI.Service.Interfaces
{
    /// <summary>
    /// Runs an AI step over a ticket's acts.
    /// </summary>
    internal interface ITicketConversationService
    {
        /// <summary>
        /// The AI step comes in as a delegate, so one way of walking the acts serves several kinds
        /// of result; addTicketName also puts the ticket name in the text.
        /// </summary>
        Task<string> GetAIResultFromActsAsync(tHdTicket ticket, IAIClient client, string responseLanguage, Func<string, string, IAIClient, string, int, CancellationToken, Task<string>> aiComputationFunction, bool addTicketName, CancellationToken cancellationToken);
    }
}
