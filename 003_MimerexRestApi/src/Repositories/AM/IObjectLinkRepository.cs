/*
 * Object links: async listing for an object id, and a synchronous NodeRelationType lookup by link
 * name.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Rest.Api.Models.AM;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mimerex.Rest.Api.Repositories.AM
{
    public interface IObjectLinkRepository
    {
        Task<IEnumerable<ObjectLink>> GetById(int objectId);
        NodeRelationType GetByName(string linkName);
    }
}
