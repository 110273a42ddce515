/*
 * Turns file data into an AnalyzedDocument and offers a boolean test and a usability check. Unlike
 * the client service, it takes no endpoint or key.
 */
using Azure.AI.DocumentIntelligence;

namespace Mimerex.API.AI.Service
{
    internal interface IDocumentIntelligenceService
    {
        Task<AnalyzedDocument> ProcessAsync(BinaryData fileToProcess, CancellationToken cancellationToken = default);
        Task<bool> TestAsync(CancellationToken cancellationToken = default);
        bool CanBeUsed();
    }
}
