/*
 * Declares a batch read of attachment links for acts and a single attachment read with a nullable
 * result.
 */
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;

namespace Mimerex.RestApi.Repositories.SD.Interfaces;

public interface IAttachmentRepository
{
    Task<IEnumerable<AttachmentLink>> GetAttachmentLinksForActs(IEnumerable<Act> acts);
    Task<Attachment?> GetById(int id);
}
