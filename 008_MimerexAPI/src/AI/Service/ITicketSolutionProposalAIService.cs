/*
 * Updates a ticket's solution proposal from its data model and a message, with an optional force
 * flag.
 */
using Mimerex.API.AI.Model;

namespace Mimerex.API.AI.Service
{
    internal interface ITicketSolutionProposalAIService
    {
        string UpdateSolutionProposal(TicketAssistantDataModel dataModel, string message, bool force = false);
    }
}
