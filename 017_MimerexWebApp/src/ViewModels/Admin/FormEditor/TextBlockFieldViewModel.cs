/*
 * A form editor item that holds a text block as HTML and as plain text, together with a Guid
 * IntextImagesUniqueUploadId.
 */
using System;
using Mimerex.WebApp.Models.Sections.FormEditor;

namespace Mimerex.WebApp.ViewModels.Admin.FormEditor
{
    public class TextBlockFieldViewModel : IFormEditorItemViewModel
    {
        public int Order { get; set; }

        public int? Column { get; set; }

        /// <summary>
        /// ColSpan starts at 2, unlike column fields, which start at 0.
        /// </summary>
        public int ColSpan { get; set; } = 2;

        public string Title { get; set; }

        public int Id { get; set; }

        public string TextHtml { get; set; }

        public Guid IntextImagesUniqueUploadId { get; set; }

        public string PlainText { get; set; }
    }
}
