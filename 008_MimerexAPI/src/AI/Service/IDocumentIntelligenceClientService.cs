/*
 * Starts an Azure Document Intelligence analysis with an explicit endpoint, key and model id. It
 * returns the long-running Operation that wraps an AnalyzeResult.
 */
using Azure;
using Azure.AI.DocumentIntelligence;

namespace Mimerex.API.AI.Service
{
    public interface IDocumentIntelligenceClientService
    {
        Task<Operation<AnalyzeResult>> AnalyzeDocumentAsync(string endpoint, string apiKey, string modelId, BinaryData file, CancellationToken cancellationToken = default);
    }
}
