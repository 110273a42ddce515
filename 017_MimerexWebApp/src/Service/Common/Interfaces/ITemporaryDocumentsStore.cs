/*
 * Keeps temporary documents grouped under a directory Guid, with each file under its own Guid.
 * Callers add streams and read files back, copy documents in from stored documents, acts,
 * articles, templates and tickets, and turn a directory into mail or API attachments. CleanUp
 * takes a TimeSpan, and RemoveAll takes only a directory id.
 */
using Mimerex.WebApp.Models.Database;
using Rebex.Mail;
using System.Net.Mail;

namespace Mimerex.WebApp.Service.Common.Interfaces
{
    public interface ITemporaryDocumentsStore
    {
        /// <summary>
        /// Both Add overloads return a Guid, the type that Remove and Get take as the file id
        /// alongside the same directory id.
        /// </summary>
        Guid Add(Guid directoryId, tDocument document, Stream stream);
        Guid Add(Guid directoryId, Models.Common.StreamedDocument document, Stream stream);
        void SaveDocumentData(Models.Common.StreamedDocument document);
        bool Remove(Guid directoryId, Guid fileId);
        bool RemoveAll(Guid directoryId);
        void CleanUp(TimeSpan time);
        Stream GetStream(Models.Common.StreamedDocument document);
        Models.Common.StreamedDocument Get(Guid directoryId, Guid id);
        Dictionary<Guid, Models.Common.StreamedDocument> GetFiles(Guid directoryId);
        List<Guid> GetFileNames(Guid directoryId);
        /// <summary>
        /// System.Net.Mail and Rebex.Mail both define Attachment, so these members name the type in
        /// full to avoid an ambiguous reference.
        /// </summary>
        IEnumerable<System.Net.Mail.Attachment> GetAttachments(Guid directoryId);
        IEnumerable<Rebex.Mail.Attachment> GetAttachmentsRebex(Guid directoryId);
        Dictionary<Guid, Rebex.Mail.Attachment> GetAttachmentsRebexWithGuid(Guid directoryId);

        IDictionary<Guid, Models.Common.StreamedDocument> Copy(Guid directoryId, int documentId);
        IDictionary<Guid, Models.Common.StreamedDocument> CopyFromAct(Guid directoryId, int actId, bool withEmbeddedImages = true);
        IDictionary<Guid, Models.Common.StreamedDocument> CopyFromArticle(Guid directoryId, int articleId, bool picturesAsAttachment);
        IDictionary<Guid, Models.Common.StreamedDocument> CopyFromTemplate(Guid directoryId, int templateId);
        (Dictionary<Guid, Models.Common.StreamedDocument> documents, List<Models.Common.DocumentsDuplicity> doclist) CopyFromTicket(Guid directoryId, int ticketId);

        /// <summary>
        /// Returns a named tuple, so callers can read documents and doclist by name.
        /// </summary>
        IEnumerable<Mimerex.API.Common.Model.IAttachment> ToApiAttachments(Guid directoryId);
        int GetTotalSize(IEnumerable<Guid> directoryIds);
    }
}
