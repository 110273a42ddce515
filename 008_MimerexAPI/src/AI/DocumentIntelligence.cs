using Mimerex.API.Utils;
using Mimerex.API.AI.Service.Interfaces;
using Azure.AI.DocumentIntelligence;

namespace Mimerex.API.AI
{
    // The static entry to the document analysis for callers without the service container (the
    // invoice processing and its settings page), in the manner of TextAnalytics.
    public static class DocumentIntelligence
    {
        /// <summary>
        /// False when the service is disabled, not configured or has reached its daily limit.
        /// </summary>
        public static bool CanBeUsed()
            => ActionInvoker<IDocumentIntelligenceService>.InvokeAction(service => service.CanBeUsed());

        /// <summary>
        /// The first document the service recognised in the file, or null.
        /// </summary>
        public static Task<AnalyzedDocument> ProcessAsync(BinaryData fileToProcess, CancellationToken cancellationToken = default)
            => ActionInvoker<IDocumentIntelligenceService>.InvokeActionAsync(service => service.ProcessAsync(fileToProcess, cancellationToken));

        /// <summary>
        /// True when a test analysis with the stored settings succeeds.
        /// </summary>
        public static Task<bool> TestAsync(CancellationToken cancellationToken = default)
            => ActionInvoker<IDocumentIntelligenceService>.InvokeActionAsync(service => service.TestAsync(cancellationToken));
    }
}
