/*
 * Exposes a database document row as an IAttachment. Name, content type, URL and the embedded flag
 * are read straight from the row on each access.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Model;

namespace Mimerex.Service.Models;

public class DocumentAttachment : IAttachment
{
    public Guid UniqueName { get; } = Guid.NewGuid();

    private tDocument document;

    public DocumentAttachment(tDocument document)
    {
        this.document = document;
    }

    public string Name => document.sDocument;

    /// <summary>
    /// A row id of 0 reads as null, and setting null writes 0 back. An unsaved document therefore
    /// reports no id.
    /// </summary>
    public int? DocumentId
    {
        get => document.iDocumentId == 0 ? null : document.iDocumentId;
        set => document.iDocumentId = value ?? 0;
    }

    public string ContentType => document.sDocumentContentType;

    public string? Url => document.Url;

    public bool EmbeddedImage => document.EmbededImage;

    public Stream GetStream()
    {
        // Each call returns a fresh stream over the row's bytes, positioned at the start.
        return new MemoryStream(document.oDocument);
    }
}
