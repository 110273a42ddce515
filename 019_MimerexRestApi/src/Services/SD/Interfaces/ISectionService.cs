/*
 * Contract for services grouped into sections: async queries return Service items wrapped in
 * QueryResult, alongside lookups by ID, last use and object class, plus form columns and icon
 * retrieval.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;

namespace Mimerex.RestApi.Services.SD.Interfaces
{
    public interface ISectionService
    {
        Task<LibraryIcon> GetSectionIcon(int? sectionId);
        /// <summary>
        /// includeFolders defaults to false and requesterId to null, so callers may pass only the
        /// query parameters and the token.
        /// </summary>
        Task<IEnumerable<QueryResult<Service>>> GetByParamsAsync(IQueryParams queryParams, CancellationToken cancellationToken, bool includeFolders = false, int? requesterId = null);
        Task<Service> GetById(IQueryParams queryParams, CancellationToken cancellationToken);
        Task<IEnumerable<NewRequestColumn>> GetFormColumns(int serviceId);
        Task<Service> GetLastUsedService(CancellationToken cancellationToken);
        /// <summary>
        /// Unlike the other lookups, this one takes no cancellation token and needs explicit person
        /// and locale IDs.
        /// </summary>
        Task<IEnumerable<Service>> GetForObjectClasses(IEnumerable<int> classIds, int personId, int localeId);
    }
}
