using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Common;

/// <summary>
/// Static entry points for the sample data, resolving ISampleDataService through ActionInvoker.
/// </summary>
public static class SampleData
{
    public static void InsertSampleData(int userId)
    {
        ActionInvoker<ISampleDataService>.InvokeAction(service => service.InsertSampleData(userId));
    }

    public static void RemoveSampleData()
    {
        ActionInvoker<ISampleDataService>.InvokeAction(service => service.RemoveSampleData());
    }
}
