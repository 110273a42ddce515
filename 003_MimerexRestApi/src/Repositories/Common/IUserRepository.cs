/*
 * Users: a UserBase by id, queries of full User records with a required checkRights flag, and two
 * suggestion searches taking a sample string and a rightLimitationPersonId; the requested-for
 * variant also takes a sectionId.
 */
using Mimerex.Rest.Api.Models.AM;
using Mimerex.Rest.Api.Models.Common;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Rest.Api.Repositories.Common
{
    public interface IUserRepository
    {
        Task<UserBase> GetById(int userId);
        Task<IEnumerable<QueryResult<User>>> GetByParamsAsync(IQueryParams queryParams, bool checkRights, CancellationToken cancellationToken);
        Task<IEnumerable<UserBase>> SuggestApplicantAsync(string sample, int rightLimitationPersonId, CancellationToken cancellationToken);
        Task<IEnumerable<UserBase>> SuggestRequestedForAsync(string sample, int sectionId, int rightLimitationPersonId, CancellationToken cancellationToken);
    }
}
