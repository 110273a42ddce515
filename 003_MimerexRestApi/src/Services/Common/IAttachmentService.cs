/*
 * Fetches a single attachment by id, asynchronously.
 */
using Mimerex.Rest.Api.Models.Common;
using Mimerex.Rest.Api.Models.SD;
using System.Threading.Tasks;

namespace Mimerex.Rest.Api.Services.Common
{
    public interface IAttachmentService
    {
        Task<Attachment> GetById(int id);
    }
}
