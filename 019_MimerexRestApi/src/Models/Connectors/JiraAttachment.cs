/*
 * Models one Jira attachment: its file name, id, content, MIME type, notation and embedded-image
 * flag. JiraAttachmentResponse wraps JiraAttachmentFields, which holds the attachment list.
 */
namespace Mimerex.RestApi.Models.Connectors;

public class JiraAttachment
{
    /// <summary>
    /// Sets only file name, notation and the embedded flag; Id, Content and MimeType keep their
    /// defaults (null).
    /// </summary>
    public JiraAttachment(string filename, string notation, bool isEmbeddedImage)
    {
        Filename = filename;
        IsEmbeddedImage = isEmbeddedImage;
        Notation = notation;
    }

    public JiraAttachment()
    {
    }


    public string Filename { get; set; }
    public int? Id { get; set; }
    public string Content { get; set; }
    public bool IsEmbeddedImage { get; set; }
    public string MimeType { get; set; }
    public string Notation { get; set; }
}

public record JiraAttachmentFields(
    System.Collections.Generic.IEnumerable<JiraAttachment> Attachment
);

public record JiraAttachmentResponse(
    JiraAttachmentFields Fields
);
