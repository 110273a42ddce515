/*
 * Data-access contract for asset documents keyed by integer id. It covers loading and inserting
 * rows and counting, asynchronously, the objects, licenses and attachments tied to a document. It
 * also covers removing object or license links and checking read, modify and delete rights for a
 * given person. Deletion has separate members for notifications, objects, licenses and documents,
 * plus a person-scoped Delete, RestoreDeleted and DeletePermanently. The interface fixes no call
 * order among them.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models.AM.AMDocuments;
using Mimerex.WebApp.ViewModels;

namespace Mimerex.WebApp.Repository.AM.Interfaces
{
    public interface IAMDocumentRepository
    {
        tblDocument GetById(int id);
        void DeleteFromNotifications(int id);
        void DeleteFromObjects(int id);
        void DeleteFromLicenses(int id);
        void DeleteFromDocuments(int id);
        void DeletePermanently(int id);
        void Delete(int id, int personId);
        void RestoreDeleted(int id);
        Task<int> GetObjectCountForDocumentAsync(int id, CancellationToken cancellationToken = default);
        Task<int> GetLicenseCountForDocumentAsync(int id, int personId, CancellationToken cancellationToken = default);
        IEnumerable<AMDocumentsTypeModel> GetDocumentTypes();
        Task<int> GetAttachmentCountForDocumentAsync(int id, CancellationToken cancellationToken = default);
        int Insert(tblDocument document);
        void RemoveObjectLinks(IEnumerable<int> ids, IEnumerable<int> objectIds, int personId);
        void RemoveLicenseLinks(int id, IEnumerable<int> licenseIds);
        bool CanRead(int id, int personId);
        bool CanModify(int id, int personId);
        bool CanDelete(int id, int personId);
        IEnumerable<object> SuggestDocument(int personId, AddDocumentType addDocumentType);
        IEnumerable<object> SuggestDocument(string sample, int personId, AddDocumentType addDocumentType);
    }
}
