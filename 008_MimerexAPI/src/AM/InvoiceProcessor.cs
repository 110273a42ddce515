using Mimerex.API.AM.Model;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Utils;
using Azure.AI.DocumentIntelligence;

namespace Mimerex.API.AM;

/// <summary>
/// Both methods only resolve IInvoiceProcessorService through ActionInvoker and forward the
/// document; ProcessFileAsync also passes its cancellation token on to the service call.
/// </summary>
public static class InvoiceProcessor
{
    /// <summary>
    /// Processes a file and returns a Invoice Template
    ///  </summary>
    /// <param name="document">Analyzed document.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    public static async Task<IEnumerable<InvoiceTemplate>> ProcessFileAsync(AnalyzedDocument document,
        CancellationToken cancellationToken = default)
        => await ActionInvoker<IInvoiceProcessorService>.InvokeActionAsync(async service => await service.ProcessFileAsync(document, cancellationToken));

    /// <summary>
    /// Initiates Method LoadDocumentInfo inside InvoiceProcessorService
    /// </summary>
    /// <param name="document">Analyzed document.</param>
    public static AMDocumentsModel LoadDocumentInfo(AnalyzedDocument document)
        => ActionInvoker<IInvoiceProcessorService>.InvokeAction(service => service.LoadDocumentInfo(document));
}
