/*
 * Checks search log entries for null and passes them to the injected repository.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Repository;
using Mimerex.WebApp.Service.SD;
using System;

namespace Mimerex.WebApp.Service.SD.Implementation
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
            // A null entry throws ArgumentNullException before the repository is called.
            if (searchLogModel == null)
            {
                throw new ArgumentNullException(nameof(searchLogModel));
            }

            searchLogRepository.Create(searchLogModel);
        }
    }
}
