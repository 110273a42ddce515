/*
 * Form data for a note on an object, with uploaded files and typed links. GetFromViewModel maps
 * the fields to an ObjectNoteModel. It then fills the model's NewAttachments with the files stored
 * under Attachments.UniqueUploadId, followed by one link attachment for each entry in
 * LinksTemporary.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Models.Database;
using static Mimerex.WebApp.Models.Database.tblDict;
using System.Collections.Generic;
using System.Linq;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.Mappers.AM;

namespace Mimerex.WebApp.ViewModels.AM
{
    public class ObjectNoteViewModel
    {
        public int NoteId { get; set; }

        public int ObjectId { get; set; }

        public int PersonId { get; set; }

        public string Subject { get; set; }

        public string Text { get; set; }

        public AttachmentsModel Attachments { get; set; }
        /// <summary>
        /// List of already saved attachments
        /// </summary>
        public IEnumerable<tDocument> AttachmentList { get; set; }
        public string LinksTemporary { get; set; }
        public CustomDateTimeModel DateAndTime { get; set; }

        public bool Popup { get; set; }
        public string AddedBy { get; set; }
        public string DateAndTimeStr { get; set; }
        public string InsertedBy { get; set; }
        public bool IsModified { get; set; }

        public ObjectNoteViewModel()
        {
        }

        /// <summary>
        /// Sets the time to the current UTC time and creates an AttachmentsModel. GetFromViewModel
        /// needs Attachments to be non-null because it reads its UniqueUploadId, and the
        /// parameterless constructor leaves it unset.
        /// </summary>
        public ObjectNoteViewModel(int objectId)
        {
            ObjectId = objectId;
            DateAndTime = new CustomDateTimeModel(System.DateTime.UtcNow, true, false);
            Attachments = new AttachmentsModel();
        }

        public ObjectNoteModel GetFromViewModel()
        {
            ObjectNoteModel model = this.ToObjectNoteModel();

            // Resolves the temporary document store from the container and wraps each uploaded
            // file as an AttachmentModel.
            IEnumerable<IAttachment> newAttachments = Infrastructure.DIContainerAccessor.Get<ITemporaryDocumentsStore>().ToApiAttachments(this.Attachments.UniqueUploadId);
            model.NewAttachments = newAttachments.Select(Orig => new AttachmentModel(Orig)).ToList();

            if (!string.IsNullOrEmpty(this.LinksTemporary))
            {
                // Links arrive comma-separated, and empty pieces are skipped, so "a,,b" or "a,b,"
                // adds two links, each with a new Guid. They are appended after the uploaded
                // files.
                string[] links = this.LinksTemporary.Split(',');
                List<AttachmentModel> attachments = model.NewAttachments.ToList();
                foreach (string linkString in links)
                {
                    if (!string.IsNullOrEmpty(linkString))
                    {
                        LinksModel linksModel = new LinksModel(linkString, System.Guid.NewGuid());
                        attachments.Add(new AttachmentModel(linksModel));
                    }
                }
                model.NewAttachments = attachments;
            }

            return model;
        }
    }
}
