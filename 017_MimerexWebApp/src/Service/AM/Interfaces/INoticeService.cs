/*
 * Reads, writes and deletes object notes by id, and adds attachment files to a note.
 */
using Mimerex.API.Common.Model;
using Mimerex.WebApp.Models.AM.Object;
using System.Collections.Generic;


namespace Mimerex.WebApp.Service.AM.Interfaces
{
    public interface INoticeService
    {
        int GetNoticeObjectId(int noticeId);
        ObjectNoteModel GetById(int noticeId);
        int CreateOrUpdate(ObjectNoteModel model);
        /// <summary>
        /// Takes four separate id sets, so records of several kinds can be removed in one call.
        /// </summary>
        void DeleteObjectLogRecords(IEnumerable<int> noteIds, IEnumerable<int> logIds, IEnumerable<int> historyIds, IEnumerable<int> documentIds);
        void AddFilesToNote(int noteId, IEnumerable<IAttachment> files);
    }
}
