using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Model.ExternalServices;

namespace Mimerex.API.Common.Repository.Interfaces
{
    /// <summary>
    /// Usage metrics for external services, tracked per service, metric name and feature.
    /// </summary>
    interface IExternalServiceRepository
    {
        ExternalServiceMetric GetServiceMetricById(int id);

        /// <summary>
        /// Updates total value (and value for today)
        /// </summary>
        void UpdateMetricValue(int metricId, int totalMetricId, int value);

        /// <summary>
        /// Tells whether a metric exists for the service and feature, so a caller can check before
        /// creating one.
        /// </summary>
        bool MetricExists(ExternalServiceType externalServiceId, string feature);

        int GetTodayValue(ExternalServiceType externalServiceId, string metricName);

        /// <summary>
        /// Returns existing available metric or creates new one if not exists yet.
        /// </summary>
        /// <returns>Enabled metric</returns>
        ExternalServiceMetric GetOrCreateServiceMetric(ExternalServiceType externalServiceId, string metricName, string feature, string groupName);

        /// <summary>
        /// Total usage across all time, in contrast to GetTodayValue.
        /// </summary>
        int GetTotalUsage(ExternalServiceType externalServiceId, string metricName);

        /// <summary>
        /// A null feature does not narrow the result by feature.
        /// </summary>
        int GetLastMonthUsage(ExternalServiceType externalServiceId, string metricName, string? feature = null);

        int ServicesWithEnabledFeature(string feature);

        int TicketsWithCalculatedSimilarityVector();
    }
}
