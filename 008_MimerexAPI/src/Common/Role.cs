using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Common;
/// <summary>
/// Static entry points. Each call resolves IRoleService through ActionInvoker and returns its
/// result.
/// </summary>
public static class Role
{
    public static tRole GetById(int id)
    {
        return ActionInvoker<IRoleService>.InvokeAction(Service => Service.GetById(id));
    }

    public static void Update(tRole role)
    {
        ActionInvoker<IRoleService>.InvokeAction(Service => Service.Update(role));
    }
}
