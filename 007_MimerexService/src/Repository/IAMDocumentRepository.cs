/*
 * Document statistics for telemetry: whether signing over web is used, counts per document type,
 * and documents signed in the last year per transfer confirmation type.
 */
using Mimerex.API.AM.Model.Print;
using Mimerex.Service.Models.Telemetry;

namespace Mimerex.Service.Repository;

internal interface IAMDocumentRepository
{
    Task<bool> IsSigningOverWebUsedAsync(CancellationToken cancellationToken);
    Task<DocumentTypes> GetDocumentsByTypeAsync(CancellationToken cancellationToken);
    Task<int> SignedDocumentsLastYearAsync(ObjectsPrintModel.TransferConfirmType transferConfirmType, CancellationToken cancellationToken);
}
