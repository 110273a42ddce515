/*
 * Section and service operations: icon lookup, service queries with requesterId defaulting to
 * null, a single service through query params, form columns, and the last used service.
 * GetLastUsedService takes no person id, unlike the repository's GetLastUsedServiceId.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Rest.Api.Models.Common;
using Mimerex.Rest.Api.Models.SD;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Rest.Api.Services.SD
{
    public interface ISectionService
    {
        Task<LibraryIcon> GetSectionIcon(int? sectionId);
        Task<IEnumerable<QueryResult<Service>>> GetByParamsAsync(IQueryParams queryParams, CancellationToken cancellationToken, int? requesterId = null);
        Task<Service> GetById(IQueryParams queryParams, CancellationToken cancellationToken);
        Task<IEnumerable<NewRequestColumn>> GetFormColumns(int serviceId);
        Task<Service> GetLastUsedService(CancellationToken cancellationToken);
    }
}
