/*
 * Core assistant operations: building a ticket's assistant tab model, a generic chat call
 * returning raw JSON, and major incident detection for a ticket.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AI.Service
{
    internal interface IAssistantService
    {
        Task<AssistantTicketTabModel> GetModelAsync(int ticketId, CancellationToken cancellationToken = default);
        /// <summary>
        /// functions and functionCall are typed as object, so the compiler does not check their
        /// shape, and this call takes no cancellation token.
        /// </summary>
        Task<string> GetGenericResponseJsonAsync(string text, string systemMessage, string instructions, 
            object functions = null, object functionCall = null, string model = null);
        Task<MajorIncidentModel> DetectMajorIncidentsAsync(int ticketId, CancellationToken cancellationToken = default);
    }
}
