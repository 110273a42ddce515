/*
 * Computes a description and solution string from a ticket's assistant data model.
 */
using Mimerex.API.AI.Model;

namespace Mimerex.API.AI.Service
{
    internal interface ITicketDescriptionAIService
    {
        string CalculateDescriptionAndSolution(TicketAssistantDataModel dataModel);
    }
}
