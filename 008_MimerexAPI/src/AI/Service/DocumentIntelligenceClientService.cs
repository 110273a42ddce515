/*
 * A thin wrapper that runs one Azure Document Intelligence analysis, creating a new client on each
 * call.
 */
using Mimerex.API.AI.Service.Interfaces;
using Mimerex.API.Common.Service;
using Azure;
using Azure.AI.DocumentIntelligence;

namespace Mimerex.API.AI.Service
{
    public class DocumentIntelligenceClientService : ServiceBase, IDocumentIntelligenceClientService
    {
        public async Task<Operation<AnalyzeResult>?> AnalyzeDocumentAsync(string endpoint, string apiKey, string modelId, BinaryData file, CancellationToken cancellationToken = default)
        {
            // Returns null instead of throwing when the key or endpoint is missing, or when the
            // endpoint is not an absolute URI.
            if (string.IsNullOrWhiteSpace(apiKey) || string.IsNullOrWhiteSpace(endpoint) || !Uri.IsWellFormedUriString(endpoint, UriKind.Absolute))
            {
                return null;
            }
            var client = new DocumentIntelligenceClient(new Uri(endpoint), new AzureKeyCredential(apiKey));
            // With WaitUntil.Completed, the await returns only after the long-running analysis has
            // finished.
            return await client.AnalyzeDocumentAsync(WaitUntil.Completed, modelId, file, cancellationToken: cancellationToken);
        }
    }
}
