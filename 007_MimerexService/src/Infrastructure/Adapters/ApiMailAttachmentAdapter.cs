/*
 * Wraps a System.Net.Mail attachment as an IAttachment, taking name and media type from it and
 * reporting no document id, no URL and no embedded image. Each adapter gets its own random
 * UniqueName, and GetStream hands out a rewound in-memory copy of the content.
 */
using System;
using System.Net.Mail;
using Mimerex.API.Common.Model;
using Attachment = System.Net.Mail.Attachment;

namespace Mimerex.Service.Infrastructure.Adapters
{
  /// <summary>
  /// Adapter for <see cref="Attachment"/> to
  /// <see cref="IAttachment"/>
  /// </summary>
  public class ApiMailAttachmentAdapter : IAttachment
  {
    private readonly Attachment mailAttachment;

    public Guid UniqueName { get; } = Guid.NewGuid();

    public ApiMailAttachmentAdapter(Attachment attachment)
    {
      mailAttachment = attachment ?? throw new ArgumentNullException(nameof(attachment));
    }

    public string Name => mailAttachment.Name;

    public int? DocumentId => default(int?);

    public string ContentType => mailAttachment.ContentType.MediaType;

    public string Url => null;

    public bool EmbeddedImage => false;

    public System.IO.Stream GetStream()
    {
      // Rewinding first makes repeated calls copy the whole content; a non-seekable content stream
      // would throw here.
      mailAttachment.ContentStream.Seek(0, System.IO.SeekOrigin.Begin);
      var stream = new System.IO.MemoryStream();
      mailAttachment.ContentStream.CopyTo(stream);
      stream.Seek(0, System.IO.SeekOrigin.Begin);
      return stream;
    }
  }
}
