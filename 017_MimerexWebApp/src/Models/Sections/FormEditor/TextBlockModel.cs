/*
 * A text-block item in the form editor that stores HTML, with ColSpan starting at 2. GetPlainText
 * builds a new HtmlTextModel from TextHtml on each call and returns its Plaintext.
 */
using System;
using Mimerex.API.Common.Model;

namespace Mimerex.WebApp.Models.Sections.FormEditor;

public class TextBlockModel : ItemModel
{
    public int Order { get; set; }

    public int? Column { get; set; }

    public int ColSpan { get; set; } = 2;

    public string? Title { get; set; }

    public int Id { get; set; }

    public string TextHtml { get; set; }

    public int SectionId { get; set; }

    public int StatusId { get; set; }

    public Guid IntextImagesUniqueUploadId { get; set; }

    public string GetPlainText()
    {
        // The second constructor argument is passed as null.
        HtmlTextModel model = new(TextHtml, null);
        return model.Plaintext;
    }
}
