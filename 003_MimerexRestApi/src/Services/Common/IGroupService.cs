/*
 * Group operations: queries with an optional member filter, create, lookup through query params,
 * delete and Delta patch by key, and membership handling through GetMember, RemoveUserFromGroup
 * and AddPersonToGroup. Delete, Patch and both membership changes are synchronous and return
 * nothing.
 */
using Mimerex.Rest.Api.Models.Common;
using Microsoft.AspNet.OData;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Rest.Api.Services.Common
{
    public interface IGroupService
    {
        Task<IEnumerable<QueryResult<Group>>> GetByParamsAsync(IQueryParams queryParams, int? memberId, CancellationToken cancellationToken);
        Task<Group> Create(Group group, CancellationToken cancellationToken);
        Task<Group> GetById(IQueryParams queryParams, CancellationToken cancellationToken);
        void Delete(int key);
        void Patch(int key, Delta<Group> item);
        Task<User> GetMember(int groupId, int userId, CancellationToken cancellationToken);
        void RemoveUserFromGroup(int groupId, int userId);
        void AddPersonToGroup(int groupId, int userId);
    }
}
