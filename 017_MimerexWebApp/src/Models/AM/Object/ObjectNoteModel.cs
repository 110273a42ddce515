/*
 * Carries one note on an object between form and server. It holds the note's ids, subject and
 * text, date and time, new uploads kept apart from documents already stored, notification
 * recipients in both string and list form, and flags for whether the note was added to notes or
 * modified.
 */
using Mimerex.API.Common.Model;
using Mimerex.WebApp.Models.AM.Asset;
using Mimerex.WebApp.Models.Database;
using System;
using System.Collections.Generic;

namespace Mimerex.WebApp.Models.AM.Object
{
    /// <summary>
    ///     Creates new note to object
    /// </summary>
    public class ObjectNoteModel
    {
        public int NoteId { get; set; }
        public int ObjectId { get; set; }

        /// <summary>
        /// PersonId of the note's owner.
        /// </summary>
        public int PersonId { get; set; }
        public string Subject { get; set; }
        public string Text { get; set; }
        public IEnumerable<AttachmentModel> NewAttachments { get; set; }
        public IEnumerable<tDocument> OldAttachments { get; set; }
        public CustomDateTimeModel DateAndTime { get; set; }
        public string NotificationRecipientIdsStr { get; set; }
        public IEnumerable<int> NotificationRecipients { get; set; }
        public string NotificationIconName { get; set; }
        public bool IsAddedToNotes { get; set; }
        public bool IsModified { get; set; }

    }
}
