/*
 * Computes a description-and-solution string from a ticket data model, in a synchronous and an
 * asynchronous form.
 */
using Mimerex.API.AI.Model;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.AI.Service.Interfaces
{
    internal interface ITicketDescriptionAIService
    {
        string CalculateDescriptionAndSolution(TicketAssistantDataModel dataModel);
        Task<string> CalculateDescriptionAndSolutionAsync(TicketAssistantDataModel dataModel, CancellationToken cancellationToken);
    }
}
