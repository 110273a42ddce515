/*
 * Reads and updates usage metrics of external services, keyed by ExternalServiceType and metric
 * name, with feature and group names where needed. The GetTodayValue and UpdateTodayValue methods
 * work on the current day's integer value.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Model.ExternalServices;

namespace Mimerex.API.Common.Service.Interfaces;

public interface IExternalServiceService
{
    ExternalServiceMetric GetServiceMetric(ExternalServiceType externalServiceId, string metricName, string feature, string groupName);
    ExternalServiceMetric GetServiceMetricById(int id);
    int GetTodayValue(ExternalServiceType externalServiceId, string metricName);
    void UpdateTodayValue(ExternalServiceType externalServiceId, string metricName, string feature, string groupName, int value);
};
