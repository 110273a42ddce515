/*
 * Reads, saves and deletes object notes and their file attachments through the object log
 * repository. A save writes the note and its new attachments inside one connection-scope
 * transaction, so both are committed together. Deletion removes note, log, history and document
 * records one at a time, each call carrying the current person's id.
 */
using System;
using System.Collections.Generic;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Repository.AM.Implementation;

namespace Mimerex.WebApp.Service.AM.Implementation
{
    public class NoticeService : INoticeService
    {
        public IObjectLogRepository objectLogRepository = new ObjectLogRepository();

        public int GetNoticeObjectId(int noticeId)
        {
            if (noticeId <= 0)
                throw new ArgumentOutOfRangeException("Parameter noticeId must be greater than 0");
            return objectLogRepository.GetNoticeObjectId(noticeId);
        }

        /// <summary>
        /// This method does no id check. A note whose liPersonId is null makes Value throw
        /// InvalidOperationException.
        /// </summary>
        public ObjectNoteModel GetById(int noticeId)
        {
            tblNotice data = objectLogRepository.GetNoteById(noticeId);
            var result = new ObjectNoteModel
            {
                PersonId = data.liPersonId.Value,
                Subject = data.txtSubject,
                Text = data.txtDesc,
                DateAndTime = new CustomDateTimeModel(data.dteDateTime, true),
                OldAttachments = objectLogRepository.GetAttachmentsByNoteId(noticeId),
            };
            return result;
        }

        public int CreateOrUpdate(ObjectNoteModel model)
        {
            // DateAndTime must have a value, or Value throws before any database work starts.
            tblNotice dbModel = new tblNotice
            {
                lintNodeId = model.ObjectId,
                liPersonId = model.PersonId,
                txtSubject = model.Subject,
                txtDesc = model.Text,
                dteDateTime = model.DateAndTime.Value
            };

            using (var scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();

                // A NoteId of 0 inserts a note and takes the new id; any other value updates that
                // note in place.
                if (model.NoteId == default)
                {
                    dbModel.intNoticeId = objectLogRepository.InsertNote(dbModel);
                }
                else
                {
                    dbModel.intNoticeId = model.NoteId;
                    objectLogRepository.UpdateNote(dbModel);
                }

                // This runs before CommitTransaction, so an exception while storing attachments
                // leaves the commit unreached.
                AddFilesToNote(dbModel.intNoticeId, model.NewAttachments);

                scope.CommitTransaction();
            }

            return dbModel.intNoticeId;
        }

        /// <summary>
        /// All four collections must be non-null, since foreach on null throws, but each may be
        /// empty. Records are deleted in the order notes, logs, history, documents.
        /// </summary>
        public void DeleteObjectLogRecords(IEnumerable<int> noteIds, IEnumerable<int> logIds, IEnumerable<int> historyIds, IEnumerable<int> documentIds)
        {
            int personId = PersonPrincipal.CurrentPersonId;

            foreach (int noteId in noteIds)
            {
                objectLogRepository.DeleteNote(noteId, personId);
            }

            foreach (int logId in logIds)
            {
                objectLogRepository.DeleteLog(logId, personId);
            }

            foreach (int historyId in historyIds)
            {
                objectLogRepository.DeleteHistory(historyId, personId);
            }

            foreach (int docId in documentIds)
            {
                objectLogRepository.DeleteDocument(docId, personId);
            }
        }

        public void AddFilesToNote(int noteId, IEnumerable<IAttachment> files)
        {
            var docIds = new List<int>();
            // Each file becomes a document row stamped with the current UTC time and the current
            // person. Its stream is copied fully into memory, and a null stream leaves the content
            // unset.
            foreach (IAttachment file in files)
            {
                var doc = new Models.Database.tDocument
                {
                    sDocument = file.Name,
                    sDocumentContentType = file.ContentType,
                    Url = file.Url,
                    Created = DateTime.UtcNow,
                    CreatedByPersonId = PersonPrincipal.CurrentPersonId
                };

                using (var stream = file.GetStream())
                {
                    if (stream != null)
                    {
                        using (var ms = new System.IO.MemoryStream())
                        {
                            stream.CopyTo(ms);
                            doc.oDocument = ms.ToArray();
                        }
                    }
                }

                docIds.Add(objectLogRepository.InsertAttachment(doc));
            }

            // All inserted ids are linked in one call after the loop, so an empty file list still
            // calls LinkAttachments with an empty list.
            objectLogRepository.LinkAttachments(docIds, noteId);
        }
    }
}
