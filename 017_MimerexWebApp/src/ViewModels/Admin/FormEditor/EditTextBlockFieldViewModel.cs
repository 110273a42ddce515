/*
 * Carries a text block's HTML for editing, together with a Guid UniqueUploadId.
 */
using System;

namespace Mimerex.WebApp.ViewModels.Admin.FormEditor
{
    public class EditTextBlockFieldViewModel
    {
        public string TextHtml { get; set; }

        public Guid UniqueUploadId { get; set; }
    }
}
