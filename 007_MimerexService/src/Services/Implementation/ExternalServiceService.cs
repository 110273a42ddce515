/*
 * Provides usage figures for external services, keyed by service type and metric name. Today's
 * value comes from the static ExternalService API. Total usage, last month's usage, the count of
 * services with a feature enabled, and the count of tickets with a similarity vector all come from
 * the injected repository.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model.ExternalServices;
using Mimerex.Service.Repository;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Services.Implementation
{
    public class ExternalServiceService : ServiceBase, IExternalServiceService
    {
        /// <summary>
        /// This field is supplied through the constructor and used by every method except
        /// GetTodayValue.
        /// </summary>
        private readonly IExternalServiceRepository externalServiceRepository;

        public ExternalServiceService(ILogger<ExternalServiceService> logger, IExternalServiceRepository externalServiceRepository) : base(logger)
        {
            this.externalServiceRepository = externalServiceRepository;
        }

        /// <inheritdoc />
        public int GetTodayValue(ExternalServiceType externalServiceId, string metricName)
        {
            // Unlike the other getters, this one bypasses the repository and reads from
            // ExternalService directly.
            return ExternalService.GetTodayValue(externalServiceId, metricName);
        }

        /// <inheritdoc />
        public int GetTotalUsage(ExternalServiceType externalServiceId, string metricName)
        {
            return externalServiceRepository.GetTotalUsage(externalServiceId, metricName);
        }

        /// <inheritdoc />
        public int GetLastMonthUsage(ExternalServiceType externalServiceId, string metricName)
        {
            return externalServiceRepository.GetLastMonthUsage(externalServiceId, metricName);
        }

        /// <inheritdoc />
        public int ServicesWithEnabledFeature(string feature)
        {
            return externalServiceRepository.ServicesWithEnabledFeature(feature);
        }

        /// <inheritdoc />
        public int TicketsWithCalculatedSimilarityVector()
        {
            // This takes no service type or metric, because the repository returns one count
            // covering every ticket.
            return externalServiceRepository.TicketsWithCalculatedSimilarityVector();
        }
    }
}
