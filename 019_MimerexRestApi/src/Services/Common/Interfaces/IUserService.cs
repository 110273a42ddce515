/*
 * Declares user reads by id and by query, applicant and requested-for suggestions, creation,
 * partial update and portrait reads.
 */
using Mimerex.RestApi.Models.Common;
using Microsoft.AspNetCore.OData.Deltas;

namespace Mimerex.RestApi.Services.Common.Interfaces;

public interface IUserService
{
    Task<RestApi.Models.Common.User> GetById(IQueryParams queryParams, CancellationToken cancellationToken);
    /// <summary>
    /// checkRights is nullable and defaults to null, whereas the repository requires a plain bool.
    /// </summary>
    Task<IEnumerable<QueryResult<User>>> GetByParamsAsync(IQueryParams queryParams, CancellationToken cancellationToken, bool? checkRights = null);
    /// <summary>
    /// Takes no rights-limitation person id, unlike the repository method of the same name.
    /// </summary>
    Task<IEnumerable<RestApi.Models.Common.UserBase>> SuggestApplicantAsync(string sample, CancellationToken cancellationToken);
    Task<IEnumerable<RestApi.Models.Common.UserBase>> SuggestRequestedForAsync(string sample, int sectionId, CancellationToken cancellationToken);
    Task<RestApi.Models.Common.User> Create(RestApi.Models.Common.User user, CancellationToken cancellationToken);
    void Update(Delta<RestApi.Models.Common.User> user, int key);
    /// <summary>
    /// Returns a nullable portrait.
    /// </summary>
    Task<UserPortrait?> GetUserPortrait(int userId);
}
