/*
 * RollableCommand pairs a label and an icon with a sequence of child commands.
 * RollableAndClickableCommand adds a first command and a clickable-command name, and optionally a
 * class and an action.
 */
using System.Collections.Generic;

namespace Mimerex.WebApp.Models.Commands;
public class RollableCommand : Command
{
    public IEnumerable<Command> Commands { get; set; }

    public RollableCommand(string text, CommandIcon icon, IEnumerable<Command> commands)
    {
        Text = text;
        Icon = icon;
        Commands = commands;
    }
}

public class RollableAndClickableCommand : RollableCommand
{
    public string ClickableCommandName { get; set; }
    public Command FirstCommand { get; set; }

    public RollableAndClickableCommand(string text, CommandIcon icon, IEnumerable<Command> commands, Command firstCommand, string clickableCommandName, string className = null, string action = null) : base(text, icon, commands)
    {
        FirstCommand = firstCommand;
        ClickableCommandName = clickableCommandName;
        Class = className;
        Action = action;
    }
}
