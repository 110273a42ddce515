/*
 * Holds the models behind grouped command bars and ticket state changes. TicketRowData carries one
 * ticket's flags under fixed JSON names. CommandGroup is a Command that also owns child commands,
 * a context-menu name and a cap on how many children show, and its subclasses each preset the
 * group Type. MoveToNextStateHelper works out, for one ticket, which states come after the current
 * one and in what order to list them. ActNewHelper only carries the values for starting a new act.
 */
using Mimerex.WebApp.Models.Database;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using static Mimerex.WebApp.Models.Database.TicketState;

namespace Mimerex.WebApp.Models.Commands;

/// <summary>
/// The JsonProperty names, not the C# property names, are what appear in the JSON, so renaming a
/// property keeps the payload while editing an attribute changes it.
/// </summary>
public class TicketRowData
{
    [JsonProperty("id")]
    public int Id { get; set; }

    [JsonProperty("solverOrOpMgr")]
    public bool SolverOrOpMgr { get; set; }

    [JsonProperty("solverPersonId")]
    public int? SolverPersonId { get; set; }

    [JsonProperty("removed")]
    public bool Removed { get; set; }

    [JsonProperty("canResolve")]
    public bool CanResolve { get; set; }

    [JsonProperty("customWorkflow")]
    public bool CustomWorkflow { get; set; }

    [JsonProperty("hasApproval")]
    public bool HasApproval { get; set; }

    [JsonProperty("resolved")]
    public bool Resolved { get; set; }

    [JsonProperty("closed")]
    public bool Closed { get; set; }

    [JsonProperty("sectionSolver")]
    public bool SectionSolver { get; set; }

    [JsonProperty("sectionMainSolver")]
    public bool SectionMainSolver { get; set; }

    [JsonProperty("anyRole")]
    public bool AnyRole { get; set; }

    [JsonProperty("markBehavior")]
    public int MarkBehavior { get; set; }
}

public class CommandGroup : Command
{
    public ICollection<Command> Commands { get; set; }
    public bool ShowInContextMenu { get; set; }
    public string NameForContextMenu { get; set; }
    public Command FirstCommand { get; set; }
    private int _visibleCommandsCount;
    public int VisibleCommandsCount
    {
        get
        {
            // Never reports more than exist: a cap of 4 with 2 commands gives 2. Commands must be
            // non-null when this is read.
            return _visibleCommandsCount > Commands.Count ? Commands.Count : _visibleCommandsCount;
        }
        set { _visibleCommandsCount = value; }
    }
    public CommandGroupType Type { get; set; }

    public CommandGroup()
    {
        Commands = new List<Command>();
        Type = CommandGroupType.Normal;
        VisibleCommandsCount = 4;
    }
    public CommandGroup(bool showInContextMenu) : this()
    {
        ShowInContextMenu = showInContextMenu;
    }

    /// <summary>
    /// Does not chain to the parameterless constructor, so VisibleCommandsCount stays 0. Only text,
    /// function, icon, controller, action and route values are copied from the given command; Url,
    /// Class, Target and the flags are not.
    /// </summary>
    public CommandGroup(CommandGroupType type, Command command, bool showInContextMenu = false, string nameForContextMenu = "", Command firstCommand = null)
    {
        Commands = new List<Command>();
        Text = command.Text;
        Function = command.Function;
        Icon = command.Icon;
        Controller = command.Controller;
        Action = command.Action;
        RouteVariables = command.RouteVariables;
        Type = type;
        ShowInContextMenu = showInContextMenu;
        NameForContextMenu = nameForContextMenu;
        FirstCommand = firstCommand;
    }
}

public class CommandChooserGroup: CommandGroup
{
    public string VariableText { get; set; }
    public string Identificator { get; set; }
    /// <summary>
    /// Implicitly runs CommandGroup() first, so Commands starts empty and the cap at 4 before Type
    /// is switched.
    /// </summary>
    public CommandChooserGroup(string identificator, string text, string variableText, CommandIcon icon)
    {
        Identificator = identificator;
        Type = CommandGroupType.RollableWithOptions;
        Icon = icon;
        Text = text;
        VariableText = variableText;
    }
}

public class CommandWithCustomOption : CommandGroup
{
    public string CustomOptionPath { get; set; }
    public object OptionModel { get; set; }
    public bool Clickable { get; set; }

    public CommandWithCustomOption(string text, CommandIcon icon, string action, string controller, object routeVariables, string customOptionPath, object optionModel, bool clickable = false)
    {
        Text = text;
        Icon = icon;
        CustomOptionPath = customOptionPath;
        Action = action;
        Controller = controller;
        RouteVariables = routeVariables;
        Type = CommandGroupType.CustomOption;
        // The target is fixed to "_blank"; no parameter changes it.
        Target = "_blank";
        OptionModel = optionModel;
        Clickable = clickable;
    }
}

public class CommandJustIcon : CommandGroup
{
    public CommandJustIcon(string text, CommandIcon icon, string function)
    {
        Text = text;
        Icon = icon;
        Function = function;
        Type = CommandGroupType.JustIcon;
    }
}

public class MoveToNextStateHelper
{
    public List<TicketState> NextStates { get; set; } = new List<TicketState>();
    public bool NextStateIsResolved { get; set; }
    public bool NextStateIsChangeSolver { get; set; }
    public bool ShowSeparator { get; set; }
    public int LastStateId { get; set; }
    public List<TicketState> AvailableStates { get; set; }

    public MoveToNextStateHelper(int ticketId, bool approvalInProgress, bool showResolved)
    {
        {
            // While an approval is in progress no states are offered; otherwise the available
            // states come from the ticket in quick-change mode.
            AvailableStates = approvalInProgress ? new List<TicketState>() : tHdTicket.GetAvailableStates(ticketId, TicketStateModel.ChangeStateMode.QuickChange).ToList();
            Mimerex.API.Common.Model.Database.TicketState actualState = Mimerex.API.SD.TicketState.GetCurrentStateByTicketId(ticketId);
            // Without a current state NextStates stays empty, and AvailableStates is only filtered
            // for resolved states below.
            if (actualState != null)
            {
                // Later states are those with a greater Order, kept in the order of
                // AvailableStates, so First and Last below mean first and last in that list.
                NextStates = AvailableStates.Where(x => x.Order > actualState.Order).ToList();
                if (NextStates.Any())
                {
                    // Both flags are taken before resolved states are removed, so
                    // NextStateIsResolved can be true even when showResolved is false.
                    NextStateIsResolved = NextStates.First().TicketStateBehaviorId == (int)TicketStateBehaviorEnum.Resolved;
                    NextStateIsChangeSolver = NextStates.First().TicketStateBehaviorId == (int)TicketStateBehaviorEnum.Change;

                    if (!showResolved)
                        NextStates = NextStates.Where(x => x.TicketStateBehaviorId != (int)TicketStateBehaviorEnum.Resolved).ToList();

                    // 0 when filtering removed every next state.
                    LastStateId = NextStates.Any() ? NextStates.Last().id : 0;
                }
                // Puts the next states first, then the remaining available states, without
                // duplicates.
                AvailableStates = NextStates.Union(AvailableStates.Except(NextStates)).ToList();
            }
            AvailableStates = AvailableStates.Where(x => showResolved || x.TicketStateBehaviorId != (int)TicketStateBehaviorEnum.Resolved).ToList();
        }
        // A separator is needed only when next states and other states are both listed: 2 next of
        // 5 available gives true, 3 of 3 gives false.
        ShowSeparator = NextStates.Count > 0 && !(NextStates.Count == AvailableStates.Count);
    }
}

public class ActNewHelper
{
    public int TicketId { get; set; }
    public int SelectedStateId { get; set; }
    public int SelectedActKindId { get; set; }
    public bool BulkAction { get; set; }
    public string TicketIds { get; set; }

    public ActNewHelper()
    { }

    public ActNewHelper(int actKindId, int ticketId)
    {
        SelectedActKindId = actKindId;
        TicketId = ticketId;
    }

    public ActNewHelper(int actKindId, int ticketId, int selectedStateId, bool bulkAction = false, string ticketIds = null)
    {
        SelectedActKindId = actKindId;
        TicketId = ticketId;
        SelectedStateId = selectedStateId;
        BulkAction = bulkAction;
        TicketIds = ticketIds;
    }
}
