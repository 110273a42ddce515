using Mimerex.API.Common.Model.ExternalServices;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Common;

/// <summary>
/// Static entry points for the daily usage counters of external services; calls resolve
/// IExternalServiceService through ActionInvoker.
/// </summary>
public static class ExternalService
{
    /// <summary>Today's value of the metric.</summary>
    public static int GetTodayValue(ExternalServiceType externalServiceId, string metricName)
    {
        return ActionInvoker<IExternalServiceService>.InvokeAction(service => service.GetTodayValue(externalServiceId, metricName));
    }

    /// <summary>Adds the value to today's counter of the metric (service, metric name, feature, group).</summary>
    public static void UpdateTodayValue(ExternalServiceType externalServiceId, string metricName, string feature, string groupName, int value)
    {
        ActionInvoker<IExternalServiceService>.InvokeAction(service => service.UpdateTodayValue(externalServiceId, metricName, feature, groupName, value));
    }
}
