/*
 * Declares group queries, creation, single reads, deletion, partial update, and reads and changes
 * of group membership.
 */
using Mimerex.RestApi.Models.Common;
using Microsoft.AspNetCore.OData.Deltas;

namespace Mimerex.RestApi.Services.Common.Interfaces;

public interface IGroupService
{
    Task<IEnumerable<QueryResult<Group>>> GetByParamsAsync(IQueryParams queryParams, int? memberId, CancellationToken cancellationToken);
    Task<RestApi.Models.Common.Group> Create(RestApi.Models.Common.Group group, CancellationToken cancellationToken);
    Task<RestApi.Models.Common.Group> GetById(IQueryParams queryParams, CancellationToken cancellationToken);
    void Delete(int key);
    /// <summary>
    /// Takes an OData Delta that carries only the changed group fields.
    /// </summary>
    void Patch(int key, Delta<RestApi.Models.Common.Group> item);
    /// <summary>
    /// Returns a nullable user for the given group and user ids.
    /// </summary>
    Task<User?> GetMember(int groupId, int userId, CancellationToken cancellationToken);
    void RemoveUserFromGroup(int groupId, int userId);
    /// <summary>
    /// Although it is named for a person, it takes a groupId and userId pair like
    /// RemoveUserFromGroup.
    /// </summary>
    void AddPersonToGroup(int groupId, int userId);
}
