/*
 * Returns the SLAs of services on behalf of a given user. It first checks that the user exists,
 * then that the current person either is that user or may read them. Only then is the query passed
 * on to the SLA repository.
 */
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;
using Mimerex.RestApi.Repositories.SD.Interfaces;
using Mimerex.RestApi.Services.Common;
using Mimerex.RestApi.Services.SD.Interfaces;
using IApiPersonRepository = Mimerex.API.Common.Repository.Interfaces.IPersonRepository;
using IApiPersonRightsRepository = Mimerex.API.Common.Repository.Interfaces.IPersonRightsRepository;

namespace Mimerex.RestApi.Services.SD
{
    public class SlaService(
        ISlaRepository slaRepository,
        IApiPersonRepository apiPersonRepository,
        IApiPersonRightsRepository apiPersonRightsRepository)
        : BaseService, ISlaService
    {
        private ISlaRepository slaRepository = slaRepository;
        private IApiPersonRepository apiPersonRepository = apiPersonRepository;
        private IApiPersonRightsRepository apiPersonRightsRepository = apiPersonRightsRepository;

        public async Task<IEnumerable<QueryResult<SlaForService>>> GetByParamsAsync(ODataQueryParams queryParams, CancellationToken cancellationToken, int userId)
        {
            // Existence is checked before rights, so an unknown id yields NotFoundException even
            // for a caller who could not read that user.
            if (!apiPersonRepository.Exists(userId))
            {
                throw new NotFoundException("User does not exist.");
            }

            // This follows the same rule as for service permissions: a user reading themselves
            // needs no CanReadPerson call.
            if (userId != PersonPrincipal.CurrentPersonId && !apiPersonRightsRepository.CanReadPerson(PersonPrincipal.CurrentPersonId, userId))
            {
                throw new ForbiddenException("User does not have permission to read this user.");
            }

            return await slaRepository.GetByParamsAsync(queryParams, cancellationToken, userId);
        }        
    }
}
