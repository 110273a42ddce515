/*
 * Data-access contract for an object's log. It handles notes and their attachments, and
 * person-scoped deletion of notes, log entries, history entries and documents. LinkAttachments
 * joins a set of attachment ids to one note id.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models.Database;

namespace Mimerex.WebApp.Repository.AM.Interfaces
{
    public interface IObjectLogRepository
    {
        int GetNoticeObjectId(int noticeId);
        tblNotice GetNoteById(int id);
        int InsertNote(tblNotice notice);
        void UpdateNote(tblNotice notice);
        void DeleteNote(int noteId, int personId);
        void DeleteLog(int logId, int personId);
        void DeleteHistory(int historyId, int personId);
        void DeleteDocument(int documentId, int personId);
        IEnumerable<tDocument> GetAttachmentsByNoteId(int noteId);
        int InsertAttachment(tDocument attachment);
        void LinkAttachments(IEnumerable<int> attachmentIds, int noteId);
    }
}
