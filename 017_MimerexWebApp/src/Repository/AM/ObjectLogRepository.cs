/*
 * Reads and writes notice rows and their document attachments through Dapper, and soft-deletes
 * notices, logs, history and node documents. Every method opens its own ConnectionScope and passes
 * that scope's transaction with each command, so a call takes part in whatever transaction the
 * scope carries. None of the delete methods removes a row; each one stamps RemovedDate and
 * RemovedByPersonId instead.
 */
using System.Collections.Generic;
using Dapper;
using Dapper.Contrib.Extensions;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Infrastructure.Data;

namespace Mimerex.WebApp.Repository.AM
{
    public class ObjectLogRepository : IObjectLogRepository
    {
        /// <summary>
        /// Returns the node id stored on the notice. QueryFirstOrDefault&lt;int&gt; gives 0 when no
        /// notice matches, so 0 cannot be told apart from a missing notice.
        /// </summary>
        public int GetNoticeObjectId(int noticeId)
        {
            var sqlQueryTreeNode = @"
					select lintNodeId from tblNotice where intNoticeId = @noticeId";

            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.QueryFirstOrDefault<int>(sqlQueryTreeNode, new { noticeId }, transaction: scope.Transaction);
            }
        }

        /// <summary>
        /// Returns null when no notice has this id.
        /// </summary>
        public API.Common.Model.Database.tblNotice GetNoteById(int noticeId)
        {
            var sqlQueryTreeNode = @"select top 1 * from tblNotice where intNoticeId = @noticeId";

            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.QueryFirstOrDefault<API.Common.Model.Database.tblNotice>(sqlQueryTreeNode, new { noticeId }, transaction: scope.Transaction);
            }
        }

        /// <summary>
        /// Dapper.Contrib's Insert returns the generated key as a long, and it is narrowed to int
        /// here.
        /// </summary>
        public int InsertNote(API.Common.Model.Database.tblNotice notice)
        {
            using (var scope = ConnectionScope.Get())
            {
                return (int)scope.Connection.Insert(notice, scope.Transaction);
            }
        }

        /// <summary>
        /// The bool that Update returns, which says whether a row matched, is discarded, so
        /// updating a missing notice fails silently.
        /// </summary>
        public void UpdateNote(API.Common.Model.Database.tblNotice notice)
        {
            using (var scope = ConnectionScope.Get())
            {
                scope.Connection.Update(notice, scope.Transaction);
            }
        }

        /// <summary>
        /// This is a soft delete. The RemovedDate is null guard makes a repeat call a no-op, so the
        /// first remover and removal time stay recorded. DeleteLog, DeleteHistory and
        /// DeleteDocument follow the same pattern on their own tables.
        /// </summary>
        public void DeleteNote(int noteId, int personId)
        {
            var sql = "UPDATE tblNotice SET RemovedDate = GETUTCDATE(), RemovedByPersonId = @personId WHERE intNoticeId = @noteId AND RemovedDate is null";

            using (var scope = ConnectionScope.Get())
            {
                scope.Connection.Execute(sql, new { noteId, personId }, transaction: scope.Transaction);
            }
        }

        public void DeleteLog(int logId, int personId)
        {
            var sql = "UPDATE tblLog SET RemovedDate = GETUTCDATE(), RemovedByPersonId = @personId WHERE intLogId = @logId AND RemovedDate is null";

            using (var scope = ConnectionScope.Get())
            {
                scope.Connection.Execute(sql, new { logId, personId }, transaction: scope.Transaction);
            }
        }

        public void DeleteHistory(int historyId, int personId)
        {
            var sql = "UPDATE tblHistory SET RemovedDate = GETUTCDATE(), RemovedByPersonId = @personId WHERE intHistoryId = @historyId AND RemovedDate is null";

            using (var scope = ConnectionScope.Get())
            {
                scope.Connection.Execute(sql, new { historyId, personId }, transaction: scope.Transaction);
            }
        }

        public void DeleteDocument(int documentId, int personId)
        {
            // Node documents are matched on AMDocumentId in NodeDocument, not on the iDocumentId
            // of tDocument that the attachment methods use.
            var sql = "UPDATE NodeDocument SET RemovedDate = GETUTCDATE(), RemovedByPersonId = @personId WHERE AMDocumentId = @documentId AND RemovedDate is null";

            using (var scope = ConnectionScope.Get())
            {
                scope.Connection.Execute(sql, new { documentId, personId }, transaction: scope.Transaction);
            }
        }

        public IEnumerable<Models.Database.tDocument> GetAttachmentsByNoteId(int noteId)
        {
            var sqlQueryTreeNode = @"SELECT * FROM tDocument WHERE AMNoticeId = @noteId";

            using (var scope = ConnectionScope.Get())
            {
                // Dapper's Query buffers by default, so all rows are read before the scope is
                // disposed and the returned sequence stays usable.
                return scope.Connection.Query<Models.Database.tDocument>(sqlQueryTreeNode, new { noteId }, transaction: scope.Transaction);
            }
        }

        public int InsertAttachment(Models.Database.tDocument attachment)
        {
            using (var scope = ConnectionScope.Get())
            {
                return (int)scope.Connection.Insert(attachment, scope.Transaction);
            }
        }

        public void LinkAttachments(IEnumerable<int> attachmentIds, int noteId)
        {
            // Dapper expands @attachmentIds into one parameter per id, so ids [4, 7] become IN
            // (@attachmentIds1, @attachmentIds2). Any earlier note link on those documents is
            // overwritten.
            var sql = "UPDATE tDocument SET AMNoticeId = @noteId WHERE iDocumentId IN @attachmentIds";

            using (var scope = ConnectionScope.Get())
            {
                scope.Connection.Execute(sql, new { attachmentIds, noteId }, transaction: scope.Transaction);
            }
        }
    }
}
