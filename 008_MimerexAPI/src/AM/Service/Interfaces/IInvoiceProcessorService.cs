/*
 * Turns an Azure Document Intelligence AnalyzedDocument into invoice templates asynchronously, or
 * into an AMDocumentsModel synchronously.
 */
using Mimerex.API.AM.Model;
using Azure.AI.DocumentIntelligence;

namespace Mimerex.API.AM.Service.Interfaces
{
    public interface IInvoiceProcessorService
    {
        Task<IEnumerable<InvoiceTemplate>> ProcessFileAsync(AnalyzedDocument document, CancellationToken cancellationToken = default(CancellationToken));
        AMDocumentsModel LoadDocumentInfo(AnalyzedDocument document);
    }
}
