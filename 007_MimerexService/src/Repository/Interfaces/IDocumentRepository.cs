/*
 * Asynchronous document access for OCR: listing act documents without OCR text, finding the oldest
 * such document from a date, loading by id and storing OCR text or error.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.Service.Repository.Interfaces
{
  public interface IDocumentRepository
  {
    Task<IEnumerable<int>> GetActDocumentsWithoutOcrTextAsync(int? fromDocumentId, int top, CancellationToken cancellationToken);

    Task<int?> FindOldestDocumentIdWithoutOcrTextAsync(System.DateTime fromDate, CancellationToken cancellationToken);
    Task<tDocument> GetByIdAsync(int documentId, CancellationToken cancellationToken);
    Task UpdateOcrInfoAsync(int documentId, string ocrText, string ocrError, CancellationToken cancellationToken);
  }
}
