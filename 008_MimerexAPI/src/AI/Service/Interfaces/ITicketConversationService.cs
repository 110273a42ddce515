using Mimerex.API.AI.Infrastructure;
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
        /// of result; addTicketName also puts the ticket name in the text. Declared in the form
        /// TicketConversationService implements and the summary and description services call.
        /// </summary>
        string GetAIResultFromActs(tHdTicket ticket, IEnumerable<tAct> acts, AIClient client, string responseLanguage, Func<string, string, AIClient, string, int, string> aiComputationFunction, bool addTicketName = false);
    }
}
