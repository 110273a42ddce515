/*
 * Object operations: queries, a single lookup from IQueryParams, a move applied from a Delta,
 * moving to trash, creation from CreateObject, and a synchronous node-rights check. Unlike
 * IObjectRepository, queries take no checkRights argument.
 */
using Mimerex.Rest.Api.Models.AM;
using Mimerex.Rest.Api.Models.Common;
using Microsoft.AspNet.OData;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mimerex.Rest.Api.Services.AM
{
    public interface IObjectService
    {
        Task<IEnumerable<QueryResult<Object>>> GetByParamsAsync(IQueryParams prms);
        Task<Object> GetById(IQueryParams queryParams);
        void Move(int objectId, Delta<Object> change);
        void MoveToTrash(int objectId);
        Task<Object> CreateObject(CreateObject createObject);
        bool AreNodeRightsEnabled();
    }
}
