/*
 * Declares the document operations of the AM area as a contract. Most members key on an integer
 * document id, and several also take a person id. The three count queries are asynchronous and
 * accept an optional cancellation token. Deletion, restore and link removal return nothing, while
 * the three permission checks each return a bool.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;
using Mimerex.WebApp.Models.AM.AMDocuments;

namespace Mimerex.WebApp.Service.AM.Interfaces
{
    public interface IAMDocumentService
    {
        void Delete(IEnumerable<int> ids);
        /// <summary>
        /// Takes the same id sequence shape as Delete, so a batch can be passed to either method
        /// unchanged.
        /// </summary>
        void RestoreDeleted(IEnumerable<int> ids);
        IEnumerable<AMDocumentsTypeModel> GetDocumentTypes();
        tblDocument GetById(int id);
        Task<int> GetObjectCountForDocumentAsync(int id, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        /// Unlike the object and attachment counts, this count also takes a person id, so its
        /// result can differ between callers for the same document.
        /// </summary>
        Task<int> GetLicenseCountForDocumentAsync(int id, int personId, System.Threading.CancellationToken cancellationToken = default);
        Task<int> GetAttachmentCountForDocumentAsync(int id, System.Threading.CancellationToken cancellationToken = default);
        IEnumerable<Mimerex.API.Common.Model.Database.tDocument> GetAttachmentsById(int id);
        /// <summary>
        /// Takes a person id, which RemoveLicenseLinks does not. Keep the two signatures apart when
        /// changing either.
        /// </summary>
        void RemoveObjectLinks(int id, IEnumerable<int> list, int personId);
        void RemoveLicenseLinks(int id, IEnumerable<int> list);
        bool CanRead(int id, int personId);
        bool CanModify(int id, int personId);
        bool CanDelete(int id, int personId);
        IEnumerable<object> SuggestDocument(string sample, AddDocumentType addDocumentType);
    }
}
