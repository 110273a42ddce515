/*
 * Saves the attachments of an HtmlTextModel to the database and returns a string. It also links
 * attachment ids to an article once that article has been inserted.
 */
using Mimerex.API.Common.Model;
using System.Threading;

namespace Mimerex.API.Common.Service.Interfaces;

public interface IDocumentService
{
    Task<string> SaveAttachmentsToDbAsync(HtmlTextModel htmlTextModel, int? personId = null, CancellationToken cancellationToken = default);
    Task UpdateAttachmentReferencesAfterArticleInsertionAsync(int articleId, IEnumerable<int> attachmentIds, CancellationToken cancellationToken);
}
