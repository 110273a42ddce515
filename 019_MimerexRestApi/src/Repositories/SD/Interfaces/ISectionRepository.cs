/*
 * Declares section and service reads: an icon, an id by localized name, service queries, form
 * columns, the last used service, services where a requester may create tickets, and sections for
 * object classes, plus a check of read rights.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;

namespace Mimerex.RestApi.Repositories.SD.Interfaces;

public interface ISectionRepository
{
    Task<LibraryIcon?> GetSectionIcon(int? sectionId);
    Task<int> GetIdByLocalizedName(string name, int localeId);
    /// <summary>
    /// The cancellation token sits before the nullable requesterId, and includeFolders defaults to
    /// false.
    /// </summary>
    Task<IEnumerable<QueryResult<Service>>> GetByParamsAsync(IQueryParams queryParams, IEnumerable<int> similarSectionIds, CancellationToken cancellationToken, int? requesterId, bool includeFolders = false);
    bool HasUserRightToReadServices(int personId);
    Task<IEnumerable<NewRequestColumn>> GetFormColumns(int serviceId);
    Task<int> GetLastUsedServiceId(int personId);
    /// <summary>
    /// includeFolders defaults to false and searchQuery defaults to null.
    /// </summary>
    Task<IEnumerable<int>> GetServicesWithRightToCreateTicket(int requesterId, bool includeFolders = false, string searchQuery = null);
    Task<IEnumerable<Service>> GetSectionsForObjectClasses(IEnumerable<int> objectKindIds, int personId, int localeId);
}
