/*
 * Updates a ticket's solution proposal from a data model and a message and returns a string; in
 * both forms force defaults to false.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.AI.Service.Interfaces;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.AI.Service.Interfaces
{
    internal interface ITicketSolutionProposalAIService
    {
        string UpdateSolutionProposal(TicketAssistantDataModel dataModel, string message, bool force = false);
        Task<string> UpdateSolutionProposalAsync(TicketAssistantDataModel dataModel, string message, bool force = false, CancellationToken cancellationToken = default);
    }
}
