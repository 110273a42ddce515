/*
 * Describes one clickable command for the UI: its label, where it leads (a URL, a JavaScript
 * function, or a controller and action with route values), its icon and a set of display flags.
 * Each constructor that takes arguments chains into the twelve-argument one, which fills the
 * shared fields. Each overload then sets the few fields it adds. Fixed controller-action pairs in
 * ControllerNames feed one overload, and two static helpers turn loosely typed values into an int
 * or a bool.
 */
using Mimerex.API.SD;
using Mimerex.WebApp.Models.Database;
using Newtonsoft.Json;
using System;

namespace Mimerex.WebApp.Models.Commands;

public class Command
{
    public string Text { get; set; }
    public string Function { get; set; }
    public string Tooltip { get; set; }
    public string Url { get; set; }
    public string Class { get; set; }
    public string Controller { get; set; }
    public string Action { get; set; }
    /// <summary>
    /// Passed through unchanged by the constructors; no code here reads its members.
    /// </summary>
    public object RouteVariables { get; set; }
    public string Target { get; set; }
    public bool OpenInPopup { get; set; }
    public bool OpenInDrawer { get; set; }
    public bool OpenInModal { get; set; }
    public bool PutUrlIntoJSFunction { get; set; }
    public bool Separator { get; set; }
    public bool ShowIconInCollapsedState { get; set; }
    public bool PrimaryCommand { get; set; }
    public CommandIcon Icon { get; set; }
    public bool HideInContextMenu { get; set; }
    public bool ShowLikeButton { get; set; }
    public bool ContextMenuOnly { get; set; }

    public Command() { }

    /// <summary>
    /// Sets the fields every overload shares; Url, Function, Class, PutUrlIntoJSFunction and
    /// ContextMenuOnly are left to the overloads that chain here.
    /// </summary>
    public Command(string text, string action, string controller, object routeVariables, CommandIcon icon = null, bool openInNewWindow = false, bool openInPopup = false, bool separator = false, bool showIconInCollapsedState = false, bool openInDrawer = false, bool showLikeButton = false, bool openInModalForm = false)
    {
        Text = text;
        Controller = controller;
        RouteVariables = routeVariables;
        Action = action;
        Icon = icon;
        // Opening in a new window is stored as the HTML target value: "_blank" when requested,
        // otherwise an empty string, never null.
        Target = openInNewWindow ? "_blank" : "";
        // A popup is kept only together with a new window: openInPopup true with openInNewWindow
        // false gives OpenInPopup false.
        OpenInPopup = openInPopup && openInNewWindow;
        OpenInDrawer = openInDrawer;
        Separator = separator;
        ShowIconInCollapsedState = showIconInCollapsedState;
        ShowLikeButton = showLikeButton;
        OpenInModal = openInModalForm;
    }

    /// <summary>
    /// Creates a command with an empty URL and no action; htmlExtraProperties (such as
    /// "onclick=...") is written into the element as the function is.
    /// </summary>
    public Command(string text, CommandIcon icon = null, bool openInNewWindow = false, string htmlExtraProperties = null, bool contextMenuOnly = false) : this(text, string.Empty, string.Empty, null, icon, openInNewWindow)
    {
        // The main constructor leaves Url null; this overload makes it an empty string instead.
        Url = string.Empty;
        Function = htmlExtraProperties;
        ContextMenuOnly = contextMenuOnly;
    }

    /// <summary>
    /// Targets an action named in <see cref="ControllerNames"/>.
    /// </summary>
    public Command(string text, ControllerAction controllerAction, object routeVariables = null, CommandIcon icon = null, bool openInNewWindow = false, bool openInPopup = false) : this(text, controllerAction.Action, controllerAction.Controller, routeVariables, icon, openInNewWindow, openInPopup)
    {
    }

    /// <summary>
    /// Overload resolution picks this over the URL overload only when a fourth string argument is
    /// given. (text, "Save", icon, "btn") lands here with Action "Save", Class "btn" and an empty
    /// Controller. (text, "/x", icon), or a bool fourth argument, goes to the URL overload.
    /// </summary>
    public Command(string text, string action, CommandIcon icon, string specClass, bool openInNewWindow = false, bool showIconInCollapsedState = false) : this(text, action, string.Empty, null, icon, openInNewWindow, showIconInCollapsedState: showIconInCollapsedState) => Class = specClass;

    public Command(string text, string url, CommandIcon icon, bool openInNewWindow = false, bool openInPopup = false, string className = null) : this(text, string.Empty, string.Empty, null, icon, openInNewWindow, openInPopup: openInPopup)
    {
        Url = url;
        Class = className;
    }

    /// <summary>
    /// Separator reaches the chained constructor as its default false and is overwritten here, so
    /// the argument still takes effect.
    /// </summary>
    public Command(string text, string action, string controller, object routeVariables, string className, string function, CommandIcon icon = null, bool openInNewWindow = false, bool openInPopup = false, bool putUrlIntoJSFunction = false, bool separator = false, bool showLikeButton = false, bool openInDrawer = false, bool contextMenuOnly = false) : this(text, action, controller, routeVariables, icon, openInNewWindow, openInPopup, openInDrawer: openInDrawer, showLikeButton: showLikeButton)
    {
        PutUrlIntoJSFunction = putUrlIntoJSFunction;
        Function = function;
        Class = className;
        Separator = separator;
        ContextMenuOnly = contextMenuOnly;
    }

    /// <summary>
    /// Tries an int first, then a bool, and otherwise falls back to 0: "12" gives 12, "true" gives
    /// 1, "False" gives 0, and "3.5" or "abc" gives 0. Null is read as "0" and also gives 0.
    /// </summary>
    public static int GetIntFromObject(object param) =>
        int.TryParse(param == null ? "0" : param.ToString(), out int id) ? id :
        bool.TryParse(param == null ? "false" : param.ToString(), out var bRes) ? (bRes ? 1 : 0) : 0;

    /// <summary>
    /// Works like GetIntFromObject with bool tried first: "True" gives true and "2" gives true. "0"
    /// or "-1" gives false because only positive numbers count, and null or unparsable text gives
    /// false.
    /// </summary>
    public static bool GetBoolFromObject(object param)
    {
        string str = param == null ? "false" : param.ToString();
        if (bool.TryParse(str, out bool result))
            return result;

        return int.TryParse(str, out int number) && number > 0;
    }

    /// <summary>
    /// A controller and one of its actions.
    /// </summary>
    public sealed record ControllerAction(string Controller, string Action);

    /// <summary>
    /// The controller actions that commands link to by name, grouped by controller.
    /// </summary>
    public static class ControllerNames
    {
        /// <summary>
        /// Each entry repeats its class name as the controller string; the ControllerAction
        /// overload of the constructor splits an entry into Controller and Action.
        /// </summary>
        public static class Act
        {
            public static readonly ControllerAction Index = new("Act", "Index");
            public static readonly ControllerAction New = new("Act", "New");
            public static readonly ControllerAction Edit = new("Act", "Edit");
        }

        public static class Attendance
        {
            public static readonly ControllerAction OvertimeDisposal = new("Attendance", "OvertimeDisposal");
        }

        public static class Knowledge
        {
            public static readonly ControllerAction Index = new("Knowledge", "Index");
            public static readonly ControllerAction New = new("Knowledge", "New");
            public static readonly ControllerAction Edit = new("Knowledge", "Edit");
        }

        public static class News
        {
            public static readonly ControllerAction ShowNews = new("News", "ShowNews");
            public static readonly ControllerAction New = new("News", "New");
            public static readonly ControllerAction Edit = new("News", "Edit");
        }

        public static class Person
        {
            public static readonly ControllerAction Create = new("Person", "Create");
            public static readonly ControllerAction Edit = new("Person", "Edit");
            public static readonly ControllerAction AddSignature = new("Person", "AddSignature");
            public static readonly ControllerAction EditSignature = new("Person", "EditSignature");
        }

        public static class TicketTemplate
        {
            public static readonly ControllerAction New = new("TicketTemplate", "New");
            public static readonly ControllerAction Edit = new("TicketTemplate", "Edit");
            public static readonly ControllerAction Schedule = new("TicketTemplate", "Schedule");
        }

        public static class WorkLoads
        {
            public static readonly ControllerAction Index = new("WorkLoads", "Index");
        }
    }

    /// <summary>
    /// Members have no explicit values, so each one's number is its position from 0; inserting or
    /// reordering members changes the numbers of the ones after it.
    /// </summary>
    public enum CommandsFor
    {
        TicketIndex,
        EditTicketRelations,
        AddTicketRelations,
        CommandsForActions,
        SubmitOk,
        Cancel,
        SubmitSend,
        SubmitCreate,
        SubmitEdit,
        SubmitSave,
        SubmitApproveOrReject,
        ActEdit,
        Manage,
        AdvancedSearch,
        EditAndDelete,
        EditAndSendAndHideAndTranslate,
        ProductPresenceChange,
        TicketActIndex,
        ActDiary,
        InventoryRestoreText,
        CommandsForObjectIndex,
        SubmitLoad,
        GenerateSecretToken
    }
}
