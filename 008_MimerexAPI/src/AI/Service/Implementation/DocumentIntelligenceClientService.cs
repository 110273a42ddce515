/*
 * Sends one document to Azure Document Intelligence and waits until the analysis has finished.
 * Returns null without calling the service when the key or endpoint is blank, or the endpoint is
 * not an absolute URI.
 */
using Mimerex.API.Common.Service.Implementation;
using Azure;
using Azure.AI.DocumentIntelligence;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.AI.Service.Implementation
{
    public class DocumentIntelligenceClientService : ServiceBase, IDocumentIntelligenceClientService
    {
        public async Task<Operation<AnalyzeResult>> AnalyzeDocumentAsync(string endpoint, string apiKey, string modelId, BinaryData file, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(apiKey)
                || string.IsNullOrWhiteSpace(endpoint)
                || !Uri.IsWellFormedUriString(endpoint, UriKind.Absolute))
            {
                return null;
            }

            // A new client is built on every call from the endpoint and key passed in.
            var client = new DocumentIntelligenceClient(new Uri(endpoint), new Azure.AzureKeyCredential(apiKey));
            // WaitUntil.Completed makes the await last until the long-running operation has
            // finished, not just until it has started.
            var operation = await client.AnalyzeDocumentAsync(WaitUntil.Completed, modelId, file, cancellationToken: cancellationToken);
            return operation;
        }
    }
}
