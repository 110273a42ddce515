/*
 * Forwards reads to IExternalServiceRepository and builds increments: UpdateTodayValue fetches the
 * metric for the given feature and group and the service's total metric, then passes both ids with
 * the value to UpdateMetricValue in a single call.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Model.ExternalServices;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;

namespace Mimerex.API.Common.Service
{
    /// <summary>
    /// Daily usage counters of the external services (ExternalServiceMetric and its values). A
    /// metric is keyed by service, metric name, feature and group; the metric with neither feature
    /// nor group is the service's total for that name, and every increment also counts there.
    /// </summary>
    internal class ExternalServiceService : ServiceBase, IExternalServiceService
    {
        private readonly IExternalServiceRepository externalServiceRepository;

        public ExternalServiceService(IExternalServiceRepository externalServiceRepository)
        {
            this.externalServiceRepository = externalServiceRepository;
        }

        public ExternalServiceMetric GetServiceMetric(ExternalServiceType externalServiceId, string metricName, string feature, string groupName)
        {
            Log.Trace("{ExternalServiceId} {MetricName} {Feature} {GroupName}", externalServiceId, metricName, feature, groupName);
            return externalServiceRepository.GetOrCreateServiceMetric(externalServiceId, metricName, feature, groupName);
        }

        public ExternalServiceMetric GetServiceMetricById(int id)
        {
            Log.Trace("{Id}", id);
            return externalServiceRepository.GetServiceMetricById(id);
        }

        public int GetTodayValue(ExternalServiceType externalServiceId, string metricName)
        {
            Log.Trace("{ExternalServiceId} {MetricName}", externalServiceId, metricName);
            // Takes only the service and metric name, with no feature or group.
            return externalServiceRepository.GetTodayValue(externalServiceId, metricName);
        }

        public void UpdateTodayValue(ExternalServiceType externalServiceId, string metricName, string feature, string groupName, int value)
        {
            Log.Trace("{ExternalServiceId} {MetricName} {Feature} {GroupName} {Value}", externalServiceId, metricName, feature, groupName, value);
            var metric = externalServiceRepository.GetOrCreateServiceMetric(externalServiceId, metricName, feature, groupName);
            // Null feature and group select the total. If the caller also passes both as null,
            // metric and total are the same row and the two ids are equal.
            var total = externalServiceRepository.GetOrCreateServiceMetric(externalServiceId, metricName, null, null);
            // The value is handed over as given; a zero or negative value is not filtered here.
            externalServiceRepository.UpdateMetricValue(metric.Id, total.Id, value);
        }
    }
}
