/*
 * Static wrapper that forwards an SLA update to ISlaService through ActionInvoker.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Internal;

public class Sla
{
    public static void Update(tSla sla)
    {
        ActionInvoker<ISlaService>.InvokeAction(Service => Service.Update(sla));
    }
}
