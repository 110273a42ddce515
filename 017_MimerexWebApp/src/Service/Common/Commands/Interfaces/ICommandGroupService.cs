/*
 * Builds CommandGroup objects, either from a predefined group or from a custom form base, using
 * untyped object parameters, and also lists int ids.
 */
using Mimerex.WebApp.Models.Commands;

namespace Mimerex.WebApp.Service.Common.Commands.Interfaces
{
    public interface ICommandGroupService
    {
        CommandGroup GetPredefinedCommandGroup(CommandGroupPredefined group, object param1 = null, object param2 = null, object param3 = null);
        CommandGroup CustomFormBaseGroup(object param1, object param2);
        List<int> GetIdsNoDeleteCustomItems();
    }
}
