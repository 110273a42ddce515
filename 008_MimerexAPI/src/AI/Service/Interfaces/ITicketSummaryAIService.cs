/*
 * Computes a ticket summary from a data model; the second tuple item is named success in the sync
 * form and updateVectors in the async one.
 */
using Mimerex.API.AI.Model;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.AI.Service.Interfaces
{
    internal interface ITicketSummaryAIService
    {
        (string ticketSummary, bool success) ComputeSummary(TicketAssistantDataModel dataModel);
        Task<(string summary, bool updateVectors)> ComputeSummaryAsync(TicketAssistantDataModel dataModel, CancellationToken cancellationToken);
    }
}
