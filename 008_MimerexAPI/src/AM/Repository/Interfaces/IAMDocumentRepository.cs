/*
 * Stores documents as tblDocument: insert returning an int, read by id, update, move a batch to
 * one folder, and link licenses, objects or attachments by lists of ids. It also lists folders,
 * optionally for one person. Its async calls give counts by type, the number of signed documents
 * in the last year for a confirm type, and whether signing over the web is used.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Model.Print;
using Mimerex.API.Common.Model.Database;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.AM.Repository.Interfaces
{
    public interface IAMDocumentRepository
    {
        int Insert(tblDocument document);
        void BulkDocumentFolderChange(IEnumerable<int> documentIds, int documentFolderId);
        tblDocument GetById(int id);
        void Update(tblDocument document);
        void LinkLicenses(int id, IEnumerable<int> licenseIds);
        void LinkObjects(int id, IEnumerable<int> objectIds);
        void LinkAttachments(int id, IEnumerable<int> attachmentIds);
        IEnumerable<DocumentFolder> GetDocumentFolders(int? personId = null);
        Task<DocumentTypes> GetDocumentsByTypeAsync(CancellationToken cancellationToken);
        Task<int> SignedDocumentsLastYearAsync(ObjectsPrintModel.TransferConfirmType transferConfirmType, CancellationToken cancellationToken);
        Task<bool> IsSigningOverWebUsedAsync(CancellationToken cancellationToken);
    }
}
