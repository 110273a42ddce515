/*
 * Declares the assistant's ticket-level calls: building the ticket tab model and detecting major
 * incidents for one ticket. It also has a generic prompt call whose functions, function call and
 * model are optional and null by default.
 */
using Mimerex.API.AI.Model;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.AI.Service.Interfaces
{
    public interface IAssistantService
    {
        Task<AssistantTicketTabModel> GetModelAsync(int ticketId, CancellationToken cancellationToken = default);
        Task<string> GetGenericResponseJsonAsync(string userPrompt, string systemPrompt, string userMessage, object functions = null, object functionCall = null, string model = null);
        Task<MajorIncidentModel> DetectMajorIncidentsAsync(int ticketId, CancellationToken cancellationToken = default);
    }
}
