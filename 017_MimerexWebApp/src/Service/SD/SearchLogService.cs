/*
 * Validates a search log record and passes it to the search log repository for storage, with the
 * repository supplied through the constructor.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.WebApp.Service.SD.Interfaces;
using System;

namespace Mimerex.WebApp.Service.SD
{
    public class SearchLogService : ISearchLogService
    {
        private readonly ISearchLogRepository searchLogRepository;

        public SearchLogService(ISearchLogRepository searchLogRepository)
        {
            this.searchLogRepository = searchLogRepository;
        }

        public void Create(SearchLog searchLogModel)
        {
            // A null record is rejected here, so the repository is never called with one.
            if (searchLogModel == null)
            {
                throw new ArgumentNullException(nameof(searchLogModel));
            }

            searchLogRepository.Create(searchLogModel);
        }
    }
}
