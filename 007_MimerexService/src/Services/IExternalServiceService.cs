/*
 * External service usage per service type and metric name (today, in total, last month). Also
 * counts services with a feature enabled and tickets with a calculated similarity vector.
 */
using Mimerex.API.Common.Model.ExternalServices;

namespace Mimerex.Service.Services;

public interface IExternalServiceService
{
  int GetTodayValue(ExternalServiceType externalServiceId, string metricName);
  int GetTotalUsage(ExternalServiceType externalServiceId, string metricName);
  int GetLastMonthUsage(ExternalServiceType externalServiceId, string metricName);
  int ServicesWithEnabledFeature(string feature);
  int TicketsWithCalculatedSimilarityVector();
}
