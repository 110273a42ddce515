/*
 * Object links: async listing by object id, and synchronous create and delete that return nothing.
 */
using Mimerex.Rest.Api.Models.AM;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mimerex.Rest.Api.Services.AM
{
    public interface IObjectLinkService
    {
        Task<IEnumerable<ObjectLink>> GetById(int objectId);
        void Create(int objectId, ObjectLink objectLink);
        void Delete(int objectId, int linkId);
    }
}
