/*
 * Converts object notes between the view model and the model in both directions via Mapperly,
 * renaming the attachment list each way. The public method toward the view model wraps a private
 * generated mapping. It then gives the result a fresh attachments holder.
 */
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.ViewModels.AM;
using Riok.Mapperly.Abstractions;

namespace Mimerex.WebApp.Mappers.AM
{
    [Mapper]
    internal static partial class ObjectNoteMapper
    {
        #region Mapping - ObjectNoteViewModel => ObjectNoteModel

        /// <summary>
        /// The note's existing attachments travel as AttachmentList on the view side and as
        /// OldAttachments on the model side. The remaining attributes keep the other named members
        /// out of the generated code.
        /// </summary>
        [MapProperty(nameof(ObjectNoteViewModel.AttachmentList), nameof(ObjectNoteModel.OldAttachments))]
        [MapperIgnoreSource(nameof(ObjectNoteModel.NotificationRecipientIdsStr))]
        [MapperIgnoreSource(nameof(ObjectNoteModel.NotificationRecipients))]
        [MapperIgnoreSource(nameof(ObjectNoteModel.NotificationIconName))]
        [MapperIgnoreSource(nameof(ObjectNoteModel.NewAttachments))]
        [MapperIgnoreSource(nameof(ObjectNoteModel.IsAddedToNotes))]
        [MapperIgnoreSource(nameof(ObjectNoteModel.IsModified))]
        public static partial ObjectNoteModel ToObjectNoteModel(this ObjectNoteViewModel source);

        #endregion Mapping - ObjectNoteViewModel => ObjectNoteModel

        #region Mapping - ObjectNoteModel => ObjectNoteViewModel

        /// <summary>
        /// Kept private so that callers go through ToObjectNoteViewModel. The four ignored targets
        /// are not filled by this step.
        /// </summary>
        [MapProperty(nameof(ObjectNoteModel.OldAttachments), nameof(ObjectNoteViewModel.AttachmentList))]
        [MapperIgnoreTarget(nameof(ObjectNoteViewModel.AddedBy))]
        [MapperIgnoreTarget(nameof(ObjectNoteViewModel.DateAndTimeStr))]
        [MapperIgnoreTarget(nameof(ObjectNoteViewModel.InsertedBy))]
        [MapperIgnoreTarget(nameof(ObjectNoteViewModel.IsModified))]
        private static partial ObjectNoteViewModel MapToObjectNoteViewModel (this ObjectNoteModel source);

        /// <summary>
        /// Mapuje ObjectNoteModel na ObjectNoteViewModel a inicializuje vždy nový objekt Attachments.
        /// </summary>
        public static ObjectNoteViewModel ToObjectNoteViewModel(this ObjectNoteModel source)
        {
            var viewModel = MapToObjectNoteViewModel(source);
            // Assigned after mapping, so each view model gets its own empty holder and never one
            // shared with the model.
            viewModel.Attachments = new AttachmentsModel();
            return viewModel;
        }

        #endregion Mapping - ObjectNoteModel => ObjectNoteViewModel
    }
}
