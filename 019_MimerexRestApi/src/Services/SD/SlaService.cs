using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;
using Mimerex.RestApi.Repositories.SD.Interfaces;
using Mimerex.RestApi.Services.Common;
using Mimerex.RestApi.Services.SD.Interfaces;
using IApiPersonRepository = Mimerex.API.Common.Repository.Interfaces.IPersonRepository;

namespace Mimerex.RestApi.Services.SD
{
    public class SlaService(
        ISlaRepository slaRepository,
        IApiPersonRepository apiPersonRepository)
        : BaseService, ISlaService
    {
        private ISlaRepository slaRepository = slaRepository;
        private IApiPersonRepository apiPersonRepository = apiPersonRepository;

        public async Task<IEnumerable<QueryResult<SlaForService>>> GetByParamsAsync(ODataQueryParams queryParams, CancellationToken cancellationToken, int userId)
        {
            if (!apiPersonRepository.Exists(userId))
            {
                throw new NotFoundException("User does not exist.");
            }

            return await slaRepository.GetByParamsAsync(queryParams, cancellationToken, userId);
        }        
    }
}
