using Mimerex.API.AI.Model;

namespace Mimerex.API.AI.Service
{
    internal interface ITicketSummaryAIService
    {
        /// <summary>
        /// str.Item1 - summmary, str.Item2 - conversation was reseted
        /// </summary>
        (string, bool) ComputeSummary(TicketAssistantDataModel dataModel);
    }
}
