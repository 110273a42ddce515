/*
 * Turns a file into an AnalyzedDocument and tests the service, with CanBeUsed reporting whether
 * the service may be called.
 */
using Azure.AI.DocumentIntelligence;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.AI.Service.Interfaces
{
    internal interface IDocumentIntelligenceService
    {
        Task<AnalyzedDocument> ProcessAsync(BinaryData fileToProcess, CancellationToken cancellationToken = default);
        Task<bool> TestAsync(CancellationToken cancellationToken = default);
        bool CanBeUsed();
    }
}
