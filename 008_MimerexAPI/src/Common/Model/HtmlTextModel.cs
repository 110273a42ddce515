using System.Collections.Generic;
using System.Linq;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Utils;
using Mimerex.Context.DB;

namespace Mimerex.API.Common.Model;

/// <summary>
/// An HTML text together with the attachments it refers to (inline images and files). The
/// attachments are stored as documents once, then linked to the act or approval item the text was
/// saved with.
/// </summary>
public class HtmlTextModel
{
    /// <summary>Document ids stored by SaveAttachmentsToDB, with the attachment each came from.</summary>
    private readonly List<(int DocumentId, IAttachment Attachment)> savedDocuments = new List<(int, IAttachment)>();

    public HtmlTextModel(string html = null, IEnumerable<IAttachment> attachments = null)
    {
        HtmlText = html;
        Attachments = attachments;
    }

    public string HtmlText { get; set; }

    public IEnumerable<IAttachment> Attachments { get; set; }

    /// <summary>
    /// The text without markup; inline images become their attachment's name in brackets.
    /// </summary>
    public string Plaintext => HtmlUtils.GetPlaintextWithImages(HtmlText, Attachments ?? Enumerable.Empty<IAttachment>());

    /// <summary>
    /// Stores every attachment as a new document in the caller's transaction. A model saves its
    /// attachments only once; later calls do nothing.
    /// </summary>
    public void SaveAttachmentsToDB(IDbContext dbContext, IDocumentRepository documentRepository)
    {
        if (Attachments == null || savedDocuments.Count > 0)
            return;

        using (dbContext.GetScope())
        {
            foreach (var attachment in Attachments)
                savedDocuments.Add((documentRepository.Insert(attachment), attachment));
        }
    }

    /// <summary>
    /// Links the stored documents to the act, marking inline images as embedded.
    /// </summary>
    public void UpdateAttachmentsAfterActSave(tAct act, IDbContext dbContext, IDocumentRepository documentRepository)
    {
        using (dbContext.GetScope())
        {
            foreach (var (documentId, attachment) in savedDocuments)
            {
                documentRepository.UpdateActId(documentId, act.iActId);
                if (attachment.EmbeddedImage)
                    documentRepository.UpdateEmbededImage(documentId, true);
            }
        }
    }

    /// <summary>
    /// Links the stored documents to the approval item, marking inline images as embedded.
    /// </summary>
    public void UpdateAttachmentsAfterApprovalSave(int ticketApprovalItemId, IDbContext dbContext, IDocumentRepository documentRepository)
    {
        using (dbContext.GetScope())
        {
            foreach (var (documentId, attachment) in savedDocuments)
            {
                documentRepository.UpdateApprovalItemId(documentId, ticketApprovalItemId);
                if (attachment.EmbeddedImage)
                    documentRepository.UpdateEmbededImage(documentId, true);
            }
        }
    }
}
