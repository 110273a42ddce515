using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.AM;

/// <summary>
/// Static entry points to the software library, resolving ISwLibService through ActionInvoker.
/// </summary>
public static partial class SwLib
{
    /// <summary>Whether the object has a software scan.</summary>
    public static bool HasScan(int objectId)
    {
        return ActionInvoker<ISwLibService>.InvokeAction(service => service.HasScan(objectId));
    }
}
