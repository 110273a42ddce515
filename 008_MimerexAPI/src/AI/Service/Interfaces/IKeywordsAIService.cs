/*
 * Computes keywords for a ticket summary and returns them with a flag; the async form names that
 * flag updateVectors.
 */
using Mimerex.API.AI.Infrastructure.Interfaces;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.AI.Service.Interfaces
{
    internal interface IKeywordsAIService
    {
        (string, bool) ComputeKeywords(string summary, int ticketId, string entityName);
        Task<(string keywords, bool updateVectors)> ComputeKeywordsAsync(string summary, int ticketId, string entityName, CancellationToken cancellationToken);
    }
}
