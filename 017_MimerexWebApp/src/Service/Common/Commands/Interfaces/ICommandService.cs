/*
 * Builds Command objects: a collection for a CommandsFor element with optional untyped parameters,
 * a news command with two open flags, and a new-object command with an optional ticket id.
 */
using Mimerex.WebApp.Models.Commands;

namespace Mimerex.WebApp.Service.Common.Commands.Interfaces
{
    public interface ICommandService
    {
        ICollection<Command> GetCommandFor(Command.CommandsFor element, object param1 = null, object param2 = null, object param3 = null);

        Command SendNewsCommand(int newsId, bool openInNewWindow, bool openInPopup);
        Command CommandsForNewObject(int? ticketId = null);
    }
}
