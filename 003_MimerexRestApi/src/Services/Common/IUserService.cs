/*
 * User operations: lookup through query params, queries with an optional rights check, two
 * suggestion searches, creation, Delta update by key, and a portrait by user id. Unlike
 * IUserRepository, the suggestions take no rightLimitationPersonId.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Rest.Api.Models.AM;
using Mimerex.Rest.Api.Models.Common;
using Microsoft.AspNet.OData;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Rest.Api.Services.Common
{
    public interface IUserService
    {
        Task<User> GetById(IQueryParams queryParams, CancellationToken cancellationToken);
        /// <summary>
        /// checkRights is a nullable bool defaulting to null, a third state next to true and false,
        /// whereas the repository requires a plain bool.
        /// </summary>
        Task<IEnumerable<QueryResult<User>>> GetByParamsAsync(IQueryParams queryParams, CancellationToken cancellationToken, bool? checkRights = null);
        Task<IEnumerable<UserBase>> SuggestApplicantAsync(string sample, CancellationToken cancellationToken);
        Task<IEnumerable<UserBase>> SuggestRequestedForAsync(string sample, int sectionId, CancellationToken cancellationToken);
        Task<User> Create(User user, CancellationToken cancellationToken);
        void Update(Delta<User> user, int key);
        Task<UserPortrait> GetUserPortrait(int userId);
    }
}
