/*
 * Lists the display modes of a command group, numbered implicitly from 0.
 */
namespace Mimerex.WebApp.Models.Commands
{
    public enum CommandGroupType
    {
        FirstCommandIsClickable,
        Rollable,
        RollableWithOptions,
        Normal,
        CustomOption,
        JustIcon
    }
}
