/*
 * Data access for asset-management documents: insert, read and update, bulk folder moves, linking
 * licenses, objects and attachments, listing folders optionally for one person, and async
 * statistics on document types and signing.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Model.Print;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Repository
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
        /// <summary>
        /// personId is optional and null by default.
        /// </summary>
        IEnumerable<DocumentFolder> GetDocumentFolders(int? personId = null);

#nullable enable

        Task<DocumentTypes> GetDocumentsByTypeAsync(CancellationToken cancellationToken);
        /// <summary>
        /// Returns an int count for one TransferConfirmType from the print model.
        /// </summary>
        Task<int> SignedDocumentsLastYearAsync(ObjectsPrintModel.TransferConfirmType transferConfirmType, CancellationToken cancellationToken);
        Task<bool> IsSigningOverWebUsedAsync(CancellationToken cancellationToken);
    }
}
