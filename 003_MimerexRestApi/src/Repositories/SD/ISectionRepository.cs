/*
 * Sections and services: icon for a nullable section id, id from a localized name, service queries
 * for an optional requester, form columns, last used service id, and service ids where a requester
 * may create tickets, with an optional search query. HasUserRightToReadServices is the only
 * synchronous member.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Rest.Api.Models.Common;
using Mimerex.Rest.Api.Models.SD;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Rest.Api.Repositories.SD
{
    public interface ISectionRepository
    {
        Task<LibraryIcon> GetSectionIcon(int? sectionId);
        Task<int> GetIdByLocalizedName(string name, int localeId);
        Task<IEnumerable<QueryResult<Service>>> GetByParamsAsync(IQueryParams queryParams, CancellationToken cancellationToken, int? requesterId);
        bool HasUserRightToReadServices(int personId);
        Task<IEnumerable<NewRequestColumn>> GetFormColumns(int serviceId);
        Task<int> GetLastUsedServiceId(int personId);
        Task<IEnumerable<int>> GetServicesWithRightToCreateTicket(int requesterId, string searchQuery = null);
    }
}
