/*
 * Reads services for the current person and guards the reads with rights checks that throw
 * ForbiddenException. A query with a semantic-search text first gets similar service ids from the
 * AI assistant and passes them to the repository with the query. GetById reuses GetByParamsAsync,
 * while GetLastUsedService queries the repository directly, and both return the first result.
 * Reading form columns first confirms the service exists, turning the API's ArgumentException into
 * NotFoundException.
 */
using Mimerex.API;
using Mimerex.API.AI;
using Mimerex.API.AI.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD;
using Mimerex.Context.DB;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;
using Mimerex.RestApi.Repositories.SD.Interfaces;
using Mimerex.RestApi.Services.Common;
using Mimerex.RestApi.Services.SD.Interfaces;
using SectionAPI = Mimerex.API.SD.Section;

namespace Mimerex.RestApi.Services.SD
{
    internal class SectionService(
        IDbContext dbContext,
        ISectionRepository sectionRepository,
        IPersonRightsService personRightsService)
        : BaseService, ISectionService
    {
        private readonly IDbContext dbContext = dbContext;
        private readonly ISectionRepository sectionRepository = sectionRepository;
        private readonly IPersonRightsService personRightsService = personRightsService;

        public async Task<IEnumerable<QueryResult<Service>>> GetByParamsAsync(IQueryParams queryParams, CancellationToken cancellationToken, bool includeFolders = false, int? requesterId = null)
        {
            // The read-rights check runs only when no requesterId is given. With a requesterId,
            // the query goes ahead without checking the current person's rights here.
            if (requesterId is null && !sectionRepository.HasUserRightToReadServices(PersonPrincipal.CurrentPersonId))
            {
                throw new ForbiddenException("Missing permissions to read services.");
            }

            IEnumerable<int> relevantItemsSemantic = [];
            if (!string.IsNullOrEmpty(queryParams.SemanticSearch))
            {
                IEnumerable<SimilarEntityResult> result = await Assistant.GetSimilarServicesAsync(queryParams.SemanticSearch, PersonPrincipal.CurrentPersonId, 5, cancellationToken: cancellationToken);
                relevantItemsSemantic = result.Select(s => s.EntityId);
            }

            IEnumerable<QueryResult<Service>> services = await sectionRepository.GetByParamsAsync(queryParams, relevantItemsSemantic, cancellationToken, requesterId, includeFolders);
            return services;
        }

        public async Task<Service?> GetById(IQueryParams queryParams, CancellationToken cancellationToken)
        {
            // Passes only the required arguments, so the rights check applies and folders are left
            // out. Yields null when nothing matches.
            IEnumerable<Service> result = (await GetByParamsAsync(queryParams, cancellationToken)).Select(r => r.Result);
            return result.FirstOrDefault();
        }

        public async Task<LibraryIcon?> GetSectionIcon(int? iconId)
        {
            return await sectionRepository.GetSectionIcon(iconId);
        }

        public async Task<IEnumerable<NewRequestColumn>> GetFormColumns(int serviceId)
        {
            try
            {
                // The result is thrown away, because the call serves only to check that the id
                // exists.
                _ = SectionAPI.GetById(serviceId);
            }
            catch (ArgumentException exception)
            {
                throw new NotFoundException(exception.Message);
            }

            // Access needs either general service-read rights or, failing those, the Requester
            // ticket role on this specific service.
            if (!sectionRepository.HasUserRightToReadServices(PersonPrincipal.CurrentPersonId))
            {
                if (!personRightsService.HaveTicketRole(PersonPrincipal.CurrentPersonId, roles: API.Common.PersonRights.TicketRoles.Requester, sectionId: serviceId))
                {
                    throw new ForbiddenException("User does not have permission to read service form.");
                }
            }

            IEnumerable<NewRequestColumn> result = await sectionRepository.GetFormColumns(serviceId);
            return result;
        }

        public async Task<Service> GetLastUsedService(CancellationToken cancellationToken)
        {
            int serviceId = await sectionRepository.GetLastUsedServiceId(PersonPrincipal.CurrentPersonId);
            // The query params are built from the service id alone.
            ODataQueryParams queryParams = new(serviceId);
            // Because this calls the repository directly, the read-rights check in
            // GetByParamsAsync does not run on this path, and no semantic ids are passed.
            IEnumerable<QueryResult<Service>> service = await sectionRepository.GetByParamsAsync(queryParams, [], cancellationToken, null);
            return service.Select((r) => r.Result).FirstOrDefault()!;
        }

        public async Task<IEnumerable<Service>> GetForObjectClasses(IEnumerable<int> classIds, int personId, int localeId)
        {
            return await sectionRepository.GetSectionsForObjectClasses(classIds, personId, localeId);
        }
    }
}
