/*
 * Reads object links for an object id and resolves a relation type from a link name.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mimerex.RestApi.Repositories.AM.Interfaces
{
    public interface IObjectLinkRepository
    {
        Task<IEnumerable<QueryResult<ObjectLink>>> GetById(int objectId);

        NodeRelationType GetByName(string linkName);
    }
}
