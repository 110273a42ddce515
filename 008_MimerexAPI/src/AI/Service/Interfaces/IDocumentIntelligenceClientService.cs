/*
 * Sends one file as BinaryData to a Document Intelligence endpoint with a key and a model id, and
 * returns the long-running operation for its AnalyzeResult.
 */
using Azure;
using Azure.AI.DocumentIntelligence;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.AI.Service.Interfaces
{
    public interface IDocumentIntelligenceClientService
    {
        Task<Operation<AnalyzeResult>> AnalyzeDocumentAsync(string endpoint, string apiKey, string modelId, BinaryData file, CancellationToken cancellationToken = default);
    }
}
