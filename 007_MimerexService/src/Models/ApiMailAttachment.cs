/*
 * Adapts a System.Net.Mail attachment to IAttachment. It reports no document id, URL or embedded
 * image, and hands out copies of its content.
 */
using Mimerex.API.Common.Model;
using System.Net.Mail;

namespace Mimerex.Service.Models;

public class ApiMailAttachment : IAttachment
{
    public Guid UniqueName { get; } = Guid.NewGuid();
    private readonly Attachment mailAttachment;

    public ApiMailAttachment(Attachment attachment)
    {
        mailAttachment = attachment ?? throw new ArgumentNullException(nameof(attachment));
    }

    public string Name => mailAttachment.Name;

    public int? DocumentId => default;

    public string ContentType => mailAttachment.ContentType.MediaType;

    public string? Url => null;

    public bool EmbeddedImage => false;

    public Stream GetStream()
    {
        // Rewinds the source first, so each call copies the whole content even after an earlier
        // read. The caller owns the returned MemoryStream, which starts at position zero.
        mailAttachment.ContentStream.Seek(0, SeekOrigin.Begin);
        var ms = new MemoryStream();
        mailAttachment.ContentStream.CopyTo(ms);
        ms.Seek(0, SeekOrigin.Begin);
        return ms;
    }
}
