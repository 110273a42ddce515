using Mimerex.API.SD;
using Mimerex.WebApp.Models.Database;
using Newtonsoft.Json;
using System;

namespace Mimerex.WebApp.Models.Commands;

/// <summary>
/// A toolbar or menu entry; it targets a URL, a controller action with route values, or a JS
/// function.
/// </summary>
public class Command
{
    public string Text { get; set; }
    public string Function { get; set; }
    public string Tooltip { get; set; }
    public string Url { get; set; }
    public string Class { get; set; }
    public string Controller { get; set; }
    public string Action { get; set; }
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

    public Command() { }

    public Command(string text, string action, string controller, object routeVariables, CommandIcon icon, bool openInNewWindow = false, bool openInPopup = false, bool separator = false, bool showIconInCollapsedState = false, bool openInDrawer = false)
    {
        Text = text;
        Controller = controller;
        RouteVariables = routeVariables;
        Action = action;
        Icon = icon;
        // An empty Target means the command opens in the same window.
        Target = openInNewWindow ? "_blank" : "";
        // Popup mode takes effect only together with openInNewWindow.
        OpenInPopup = openInPopup && openInNewWindow;
        OpenInDrawer = openInDrawer;
        Separator = separator;
        ShowIconInCollapsedState = showIconInCollapsedState;
    }

    /// <summary>
    /// Creates a command with an empty URL and no action.
    /// </summary>
    public Command(string text, CommandIcon icon, bool openInNewWindow = false) : this(text, string.Empty, string.Empty, null, icon, openInNewWindow) => Url = string.Empty;

    public Command(string text, string action, CommandIcon icon, string specClass, bool openInNewWindow = false, bool showIconInCollapsedState = false) : this(text, action, string.Empty, null, icon, openInNewWindow, showIconInCollapsedState: showIconInCollapsedState) => Class = specClass;

    public Command(string text, string url, CommandIcon icon, bool openInNewWindow = false, bool openInPopup = false, string className = null) : this(text, string.Empty, string.Empty, null, icon, openInNewWindow, openInPopup: openInPopup)
    {
        Url = url;
        Class = className;
    }

    public Command(string text, string action, string controller, object routeVariables, string className, string function, CommandIcon icon, bool openInNewWindow = false, bool openInPopup = false, bool putUrlIntoJSFunction = false, bool separator = false) : this(text, action, controller, routeVariables, icon, openInNewWindow, openInPopup)
    {
        PutUrlIntoJSFunction = putUrlIntoJSFunction;
        Function = function;
        Class = className;
        Separator = separator;
    }

    /// <summary>
    /// Accepts numbers or booleans; true maps to 1, and null or anything unparsable gives 0.
    /// </summary>
    public static int GetIntFromObject(object param) =>
        int.TryParse(param == null ? "0" : param.ToString(), out int id) ? id :
        bool.TryParse(param == null ? "false" : param.ToString(), out var bRes) ? (bRes ? 1 : 0) : 0;

    /// <summary>
    /// Bool text is parsed first; otherwise only a positive integer counts as true, so "0", "-1"
    /// and text give false.
    /// </summary>
    public static bool GetBoolFromObject(object param)
    {
        string str = param == null ? "false" : param.ToString();
        if (bool.TryParse(str, out bool result))
            return result;

        return int.TryParse(str, out int number) && number > 0;
    }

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
