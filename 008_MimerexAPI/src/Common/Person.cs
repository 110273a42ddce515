using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Common;
/// <summary>
/// Static entry points for persons. Each call resolves its service through ActionInvoker and
/// returns its result.
/// </summary>
public static class Person
{
    /// <summary>The system person, who acts for background work.</summary>
    public static tPerson GetSystem()
    {
        return ActionInvoker<ISpecialPersonTypeService>.InvokeAction(service => service.GetSystem());
    }
}
