/*
 * CommandOption is a command entry that can be marked Selected and carries the text shown on its
 * main command. Both constructors chain into Command and then set the same fields again.
 */
namespace Mimerex.WebApp.Models.Commands;

public class CommandOption : Command
{
    public bool Selected { get; set; }
    public string MainCommandText { get; set; }

    public CommandOption() { }

    /// <summary>
    /// base(text, icon) resolves to the Command overload that empties Url; Function is then
    /// replaced with the given function.
    /// </summary>
    public CommandOption(string text, CommandIcon icon, string function, bool selected, bool showIconInCollapsedState = false, string mainCommandText = null, bool separator = false) : base(text, icon)
    {
        Text = text;
        Icon = icon;
        Function = function;
        Selected = selected;
        Separator = separator;
        ShowIconInCollapsedState = showIconInCollapsedState;
        // Falls back to the option's own text only on null; an empty string is kept.
        MainCommandText = mainCommandText == null ? text : mainCommandText;
    }

    public CommandOption(string text, CommandIcon icon, string action, string controller, object routeVariables, bool selected, bool showIconInCollapsedState = false, string mainCommandText = null, bool separator = false) : base(text, action, controller, routeVariables, icon)
    {
        Text = text;
        Icon = icon;
        Action = action;
        Controller = controller;
        RouteVariables = routeVariables;
        Selected = selected;
        Separator = separator;
        ShowIconInCollapsedState = showIconInCollapsedState;
        MainCommandText = mainCommandText == null ? text : mainCommandText;
    }
}
