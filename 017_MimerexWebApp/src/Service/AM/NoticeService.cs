/*
 * Maps stored notices to and from ObjectNoteModel, stores their attachments and deletes object-log
 * records, all through one object-log repository kept in a public field. CreateOrUpdate builds a
 * tblNotice from the model and inserts it when NoteId is 0, otherwise updates it. It then stores
 * the new attachments through AddFilesToNote, all inside one transaction on the scoped connection.
 * GetById reads a notice back together with its stored attachments. DeleteObjectLogRecords removes
 * notes, logs, history entries and documents one id at a time, passing the current person's id
 * with each call.
 */
using System;
using System.Collections.Generic;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Service.AM.Interfaces;

namespace Mimerex.WebApp.Service.AM
{
    public class NoticeService : INoticeService
    {
        /// <summary>
        /// Every method goes through this field; it is created with the instance and, being public,
        /// can be replaced by a caller.
        /// </summary>
        public IObjectLogRepository objectLogRepository = new ObjectLogRepository();

        public int GetNoticeObjectId(int noticeId)
        {
            // Zero and negative ids are rejected before any repository call, so an id of 0 throws
            // ArgumentOutOfRangeException.
            if (noticeId <= 0)
            {
                throw new ArgumentOutOfRangeException("Parameter noticeId must be greater than 0");
            }

            return this.objectLogRepository.GetNoticeObjectId(noticeId);
        }

        public ObjectNoteModel GetById(int noticeId)
        {
            tblNotice c = objectLogRepository.GetNoteById(noticeId);
            ObjectNoteModel model = new ObjectNoteModel();
            // liPersonId is nullable, and .Value throws InvalidOperationException when the stored
            // notice has no person.
            model.PersonId = c.liPersonId.Value;
            model.Subject = c.txtSubject;
            model.Text = c.txtDesc;
            model.DateAndTime = new CustomDateTimeModel(c.dteDateTime, true, false);
            model.OldAttachments = objectLogRepository.GetAttachmentsByNoteId(noticeId);
            return model;
        }

        public int CreateOrUpdate(ObjectNoteModel model)
        {
            tblNotice c = new tblNotice();
            c.lintNodeId = model.ObjectId;
            c.liPersonId = model.PersonId;
            c.txtSubject = model.Subject;
            c.txtDesc = model.Text;
            c.dteDateTime = model.DateAndTime.Value;

            using (ScopeInfo connection = ConnectionScope.Get())
            {
                // The insert or update, plus every attachment insert and link, run before
                // CommitTransaction; an exception in any of them skips the commit.
                connection.BeginTransaction();
                // A NoteId of 0 marks a new note, and the id from InsertNote becomes intNoticeId.
                // For example, if the insert returns 42, the attachments are linked to 42 and 42
                // is returned.
                if (model.NoteId == 0)
                {
                    c.intNoticeId = this.objectLogRepository.InsertNote(c);
                }
                else
                {
                    c.intNoticeId = model.NoteId;
                    this.objectLogRepository.UpdateNote(c);
                }
                // This runs in both branches, so an update can also add attachments.
                this.AddFilesToNote(c.intNoticeId, model.NewAttachments);
                connection.CommitTransaction();
            }
            return c.intNoticeId;
        }

        public void DeleteObjectLogRecords(IEnumerable<int> noteIds,IEnumerable<int> logIds,IEnumerable<int> historyIds,IEnumerable<int> documentIds)
        {
            // Read once, so every deletion below records the same person.
            int currentUserId = PersonPrincipal.CurrentPersonId;

            // The four loops run in this order with one repository call per id; an empty sequence
            // skips its loop, and a null one throws NullReferenceException at the foreach.
            foreach (int id in noteIds)
            {
                this.objectLogRepository.DeleteNote(id,currentUserId);
            }

            foreach (int id in logIds)
            {
                this.objectLogRepository.DeleteLog(id,currentUserId);
            }

            foreach (int id in historyIds)
            {
                this.objectLogRepository.DeleteHistory(id,currentUserId);
            }

            foreach (int id in documentIds)
            {
                this.objectLogRepository.DeleteDocument(id,currentUserId);
            }
        }

        /// <summary>
        /// Each file becomes a tDocument stamped with the UTC time and the current person, and is
        /// inserted on its own; the collected ids are then linked to the note in a single call,
        /// even when the list is empty.
        /// </summary>
        public void AddFilesToNote(int noteId, IEnumerable<IAttachment> files)
        {
            List<int> attachmentIds = new List<int>();
            foreach (var file in files)
            {
                var attachment = new Mimerex.WebApp.Models.Database.tDocument()
                {
                    sDocument = file.Name,
                    sDocumentContentType = file.ContentType,
                    Url = file.Url,
                    Created = DateTime.UtcNow,
                    CreatedByPersonId = PersonPrincipal.CurrentPersonId
                };
                using (var stream = file.GetStream())
                {
                    // A file with no stream is stored with its name, content type and Url but no
                    // content bytes.
                    if (stream != null)
                    {
                        using (var memoryStream = new System.IO.MemoryStream())
                        {
                            stream.CopyTo(memoryStream);
                            attachment.oDocument = memoryStream.ToArray();
                        }
                    }
                }

                attachmentIds.Add(objectLogRepository.InsertAttachment(attachment));
            }

            objectLogRepository.LinkAttachments(attachmentIds, noteId);
        }
    }
}
