using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.SD;
/// <summary>
/// Static entry points for organizations (tAccount records). Each call resolves
/// IOrganizationService through ActionInvoker and returns its result.
/// </summary>
public static class Organization
{
    public static tAccount GetByName(string name)
    {
        return ActionInvoker<IOrganizationService>.InvokeAction(Service => Service.GetByName(name));
    }

    public static int Create(tAccount organization)
    {
        return ActionInvoker<IOrganizationService>.InvokeAction(Service => Service.Create(organization));
    }

    public static tAccount GetById(int id)
    {
        return ActionInvoker<IOrganizationService>.InvokeAction(Service => Service.GetById(id));
    }
}
