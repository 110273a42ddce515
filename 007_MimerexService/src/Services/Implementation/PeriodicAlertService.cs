/*
 * Passes the request for periodic alerts to send straight to the repository and returns the
 * repository's result. It adds only a trace log entry with an empty message, and this class does
 * no filtering or selection of its own.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Service.Repository;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Services.Implementation
{
    internal class PeriodicAlertService : ServiceBase, IPeriodicAlertService
    {
        private readonly IPeriodicAlertRepository periodicAlertRepository;

        public PeriodicAlertService(
            ILogger<PeriodicAlertService> logger,
            IPeriodicAlertRepository periodicAlertRepository) : base(logger)
        {
            this.periodicAlertRepository = periodicAlertRepository;
        }

        public async Task<IEnumerable<PeriodicAlert>> GetAllToSendAsync(CancellationToken cancellationToken)
        {
            logger.LogTrace("");
            return await periodicAlertRepository.GetAllToSendAsync(cancellationToken);
        }
    }
}
