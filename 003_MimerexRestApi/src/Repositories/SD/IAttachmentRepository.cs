/*
 * Attachments: links for a batch of acts in one call, and a single attachment by id.
 */
using Mimerex.Rest.Api.Models.Common;
using Mimerex.Rest.Api.Models.SD;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mimerex.Rest.Api.Repositories.SD
{
    public interface IAttachmentRepository
    {
        Task<IEnumerable<AttachmentLink>> GetAttachmentLinksForActs(IEnumerable<Act> acts);
        Task<Attachment> GetById(int id);
    }
}
