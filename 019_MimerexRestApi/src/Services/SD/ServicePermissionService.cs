/*
 * Returns a user's service permissions after an access check. The current person may read their
 * own permissions. Reading another user's needs the person-rights repository to confirm the
 * current person can read that user, or else ForbiddenException is thrown. The query is then
 * handed unchanged to the permission repository.
 */
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;
using Mimerex.RestApi.Repositories.SD.Interfaces;
using Mimerex.RestApi.Services.Common;
using Mimerex.RestApi.Services.SD.Interfaces;
using IApiPersonRightsRepository = Mimerex.API.Common.Repository.Interfaces.IPersonRightsRepository;

namespace Mimerex.RestApi.Services.SD
{
    public class ServicePermissionService(
        IServicePermissionRepository servicePermissionRepository,
        IApiPersonRightsRepository apiPersonRightsRepository)
        : BaseService, IServicePermissionService
    {
        private readonly IServicePermissionRepository servicePermissionRepository = servicePermissionRepository;
        private readonly IApiPersonRightsRepository apiPersonRightsRepository = apiPersonRightsRepository;

        public Task<IEnumerable<QueryResult<ServicePermission>>> GetByParamsAsync(ODataQueryParams queryParams, CancellationToken cancellationToken, int userId)
        {
            // For example, person 7 asking for user 7 skips the rights lookup, but asking for user
            // 9 needs CanReadPerson(7, 9) to be true.
            if (userId != PersonPrincipal.CurrentPersonId && !apiPersonRightsRepository.CanReadPerson(PersonPrincipal.CurrentPersonId, userId))
            {
                throw new ForbiddenException("User does not have permission to read this user.");
            }

            // The repository's task is returned without await, so its exceptions surface wherever
            // the caller awaits it.
            return servicePermissionRepository.GetByParamsAsync(queryParams, cancellationToken, userId);
        }
    }
}
