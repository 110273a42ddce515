using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.Common.Repository.Interfaces
{
    /// <summary>
    /// Data access for documents and their attachments. Some writes skip the document cache, so
    /// callers must not rely on GetById reflecting them.
    /// </summary>
    public interface IDocumentRepository
    {
        /// <summary>
        /// Returns only the name of the document, without loading the full record returned by
        /// GetById.
        /// </summary>
        string GetNameById(int documentId);

        /// <summary>
        /// Inserts a new attachment as a document
        /// </summary>
        /// <param name="document"></param>
        /// <param name="personId"></param>
        /// <returns>document Id</returns>
        int Insert(IAttachment document, int? personId = null);

        /// <summary>
        /// Inserts a new document
        /// </summary>
        /// <param name="document"></param>
        /// <returns>document Id</returns>
        int Insert(tDocument document);

        /// <summary>
        /// Insert a new document
        /// </summary>
        Task<int> InsertAsync(tDocument document, CancellationToken cancellationToken);

        /// <summary>
        /// Returns the document with full data. The result might be cached
        /// </summary>
        tDocument GetById(int documentId);

        /// <summary>
        /// Updates the document. Invalidates the cache.
        /// </summary>
        void Update(tDocument document);

        /// <summary>
        /// Updates the document. Invalidates the cache.
        /// </summary>
        Task UpdateAsync(tDocument document, CancellationToken cancellationToken);

        /// <summary>
        /// Updates the actId within document record. The updated value is not populated to the documents cache.
        /// </summary>
        void UpdateActId(int documentId, int actId);

        /// <summary>
        /// Updates the approvalItemId within document record. The updated value is not populated to the documents cache.
        /// </summary>
        void UpdateApprovalItemId(int documentId, int approvalItemId);

        /// <summary>
        /// Updates the solverInstructionsTicketStateId within document record. The updated value is not populated to the documents cache.
        /// </summary>
        void UpdateSolverInstructionsTicketStateId(int documentId, int stateId);

        /// <summary>
        /// Updates if the file is embeded along as an html image. Value is inserted when sending a ticket. The updated value is not populated to the documents cache.
        /// </summary>
        void UpdateEmbededImage(int documentId, bool value);

        /// <summary>
        /// Sets one article id on every listed document in a single call. An empty list leaves
        /// nothing to change.
        /// </summary>
        Task UpdateArticleIdBulkAsync(IEnumerable<int> documentIds, int articleId, CancellationToken cancellationToken);

        /// <summary>
        /// Returns the documents for given act. One document per each revision.
        /// </summary>
        IEnumerable<tDocument> GetByAct(int actId, bool includeEmbeddedImages = true);

        /// <summary>
        /// Returns the documents for given ticket template. Includes inactive documents.
        /// </summary>
        IEnumerable<tDocument> GetByTicketTemplate(int templateId, bool includeEmbeddedImages = true);

        /// <summary>
        /// Returns the documents based on attached AM documents
        /// </summary>
        IEnumerable<tDocument> GetByAMDocumentId(int amDocumentId);

        /// <summary>
        /// Returns the documents attached to the given related ticket rule.
        /// </summary>
        IEnumerable<tDocument> GetByRelatedTicketRuleId(int relatedTicketRuleId);

        /// <summary>
        /// Returns the documents with full data. The result might be cached
        /// </summary>
        IEnumerable<tDocument> GetByApprovalItem(int approvalItemId, bool includeEmbeddedImages = true);

        /// <summary>
        /// Removes all listed documents at once. Any cached copies of these documents need to be
        /// considered by the caller.
        /// </summary>
        void Remove(IEnumerable<int> documentIds);

        /// <summary>
        /// Returns the documents for given print report
        /// </summary>
        IEnumerable<tDocument> GetByPrintReportTemplateId(int printReportTemplateId);

        /// <summary>
        /// Assigns the given unique guid to a single document.
        /// </summary>
        Task UpdateUniqueGuidAsync(int documentId, Guid uniqueGuid, CancellationToken cancellationToken);
    }
}
