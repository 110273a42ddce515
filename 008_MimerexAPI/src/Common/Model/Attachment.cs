/*
 * Adapts a tDocument row to IAttachment under a caller-supplied Guid. It exposes the row's name,
 * content type, URL, embedded-image flag and bytes, and can wrap them as a Rebex LinkedResource
 * whose ContentId is that Guid.
 */
using Mimerex.API.Common.Model.Database;
using Rebex.Mail;
using Rebex.Mime.Headers;
using System;
using System.IO;

namespace Mimerex.API.Common.Model;

public class Attachment : IAttachment
{
  private readonly tDocument Document;
  private readonly Guid UniqueId;

  public Attachment(tDocument document, Guid uniqueId)
  {
    Document = document;
    UniqueId = uniqueId;
  }

  public string Name => Document.sDocument;

  public Guid UniqueName => UniqueId;

  /// <summary>
  /// A stored id of 0 is reported as null, so callers see no document id rather than 0.
  /// </summary>
  public int? DocumentId => Document.iDocumentId == 0 ? null : Document.iDocumentId;

  public string ContentType => Document.sDocumentContentType;
  public string Url => Document.Url;
  public bool EmbeddedImage => Document.EmbededImage;

  /// <summary>
  /// Each call wraps the byte array in a new MemoryStream, or returns null when there are no bytes;
  /// ToLinkedResource passes that result on unchanged.
  /// </summary>
  public Stream GetStream() => Document.oDocument != null ? new MemoryStream(Document.oDocument) : null;

  public LinkedResource ToLinkedResource()
  {
    var lr = new LinkedResource(GetStream(), Name, ContentType) { ContentId = UniqueName.ToString() };
    return lr;
  }
}
