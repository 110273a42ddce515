/*
 * Despite their Set names, SetCommands and SetCommand return built objects: a CommandsWrapper for
 * a page and a CommandGroup for a predefined group. EmptyButtonGroup takes no inputs at all.
 */
using Mimerex.WebApp.Models.Commands;

namespace Mimerex.WebApp.Service.Common.Commands.Interfaces
{
    public interface ICommandsWrapperService
    {
        CommandsWrapper SetCommands(CommandsForPage commandType, object param1 = null, object param2 = null, object param3 = null);
        CommandGroup SetCommand(CommandGroupPredefined commandType, object param1 = null, object param2 = null);
        CommandGroup EmptyButtonGroup();
    }
}
